/*
 * Starts loading the main scene in the background on Start, then reads a saved preference to see
 * whether the terms were accepted before. If they were, it goes straight to the scene switch;
 * otherwise it shows the terms dialog. Accepting saves the flag and takes the same path, while
 * declining only shows an alert and leaves the dialog open. The switch step locks the canvas,
 * hides the dialog, adds the loading indicator and hands WillPushMainScene to SceneLoader as its
 * callback.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class IntroCanvasController : MonoBehaviour
{
	private const string TERMS_CONDITIONS_SAVED_OPTION_KEY = "terms_conditions_saved_option";
	[SerializeField] private GameObject TermsDialog;
	
	[SerializeField] private GameObject LoadingIndicatorPrefab;
	private GameObject LoadingIndicator;
	
	private void Start()
	{
		StartLoadingMainScene();
		LoadUserData();
	}
	
	private void StartLoadingMainScene()
	{
		StartCoroutine(SceneLoader.LoadScene("TelretorMain"));
	}
	
	// Shows the TOS dialog if the terms have not been accepted yet, otherwise prepares to switch scenes
	private void LoadUserData()
	{
		// The key holds 0 or 1; a missing key falls back to 0, so a first launch counts as not
		// accepted.
		bool areLegalTermsAccepted = Convert.ToBoolean(PlayerPrefs.GetInt (TERMS_CONDITIONS_SAVED_OPTION_KEY, 0));
		if(areLegalTermsAccepted)
		{
			PrepareToPushMainScene();
		}
		else
		{
			TermsDialog.SetActive(true);
			Tracking.LogTOSShown();
		}
	}
	
	private void CreateLoadingIndicator()
	{
		if(LoadingIndicatorPrefab != null)
		{
			LoadingIndicator = Instantiate(LoadingIndicatorPrefab);
			DontDestroyOnLoad(LoadingIndicator);
			LoadingIndicator.transform.SetParent(transform, false);
		}
	}
	
	private void RemoveLoadingIndicator()
	{
		if(LoadingIndicator != null)
		{
			Destroy(LoadingIndicator);
			LoadingIndicator = null;
		}
	}
	#region Terms and Conditions
	/// <summary>
	/// Method for handling the TOS accepted state
	/// </summary>
	public void AcceptTermsButtonHandler()
	{
		PlayerPrefs.SetInt (TERMS_CONDITIONS_SAVED_OPTION_KEY, 1);
		Tracking.LogTOSAccepted();
		PrepareToPushMainScene();
	}
	
	/// <summary>
	/// Method for handling TOS declined state
	/// </summary>
	public void DeclineTermsButtonHandler()
	{
		Tracking.LogTOSDeclined();
		// The dialog stays active, so the user can still accept afterwards.
		NativeUtil.ShowSimpleAlert("License Agreement","You must agree to the terms of the EULA and the Privacy Statement to use this Application.", "OK");
	}
	#endregion
	#region Internal Methods
	private void PrepareToPushMainScene()
	{
		// Stops this canvas from taking clicks, so the terms buttons can't start a second switch
		// while the scene loads.
		GetComponent<CanvasGroup>().blocksRaycasts = false;
		TermsDialog.SetActive(false);
		CreateLoadingIndicator();
		StartCoroutine(SceneLoader.ReadyToSwitchScene(WillPushMainScene));
	}
	
	private void WillPushMainScene()
	{
	}
	#endregion
}
