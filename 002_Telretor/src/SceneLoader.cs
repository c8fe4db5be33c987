/*
 * Splits an asynchronous scene load into loading and activation, sharing state through static
 * fields. LoadScene starts the load with activation held back. ReadyToSwitchScene, run afterwards,
 * waits until progress reaches 0.9, where Unity pauses a load whose activation is blocked. It then
 * runs the callback, clears both flags and lets the scene activate.
 */
using UnityEngine;
using System;
using System.Collections;

public class SceneLoader : MonoBehaviour
{
	static private AsyncOperation LoaderAsyncOperation;
	static public bool IsLoading = false;
	static public bool DidRequestSwitch = false;
	
	
	static public IEnumerator LoadScene(string levelName)
	{
		yield return null;
		
		IsLoading = true;
		LoaderAsyncOperation = Application.LoadLevelAsync(levelName);
		LoaderAsyncOperation.allowSceneActivation = false;
		yield return LoaderAsyncOperation;
	}
	
	static public IEnumerator ReadyToSwitchScene(Action onCompleteCallback)
	{
		yield return null;
		// A repeat call while one is already waiting does nothing because DidRequestSwitch is set;
		// without a prior LoadScene, IsLoading is false and nothing happens.
		if(SceneLoader.IsLoading && SceneLoader.DidRequestSwitch == false)
		{
			SceneLoader.DidRequestSwitch=true;
			while(SceneLoader.LoaderAsyncOperation.progress < 0.9f)
			{
				yield return null;
			}
			
			if(onCompleteCallback != null)
			{
				onCompleteCallback();
			}
			
			SceneLoader.IsLoading=false;
			SceneLoader.DidRequestSwitch=false;
			SceneLoader.LoaderAsyncOperation.allowSceneActivation=true;
		}
	}	


}
