/*
 * Coordinates two posing helpers, one for jewelry and one for the character, both built in Start
 * from the same BotControl and settings and advanced every frame. Saving and applying poses first
 * run an analysis of both helpers. That analysis only re-runs when BotControl reports its posing
 * state dirty, and the flag is cleared only when both helpers succeed. Applying a pose loads it
 * from a resource or a file path and routes it by the pose's type.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoseAnalyzer : MonoBehaviour {
	public float animateTime;
	public bool animate;
	public GameObject splinePrefab;

	private CharacterPosing characterPosing;
	private JewelryPosing jewelryPosing;
	private BotControl botControl;

	/// <summary>
	/// The helpers are null until Start runs, so Update and every public method depend on it having
	/// run first.
	/// </summary>
	void Start () {
		botControl = GetComponent<BotControl>();
		jewelryPosing = new JewelryPosing(botControl, splinePrefab, animate, animateTime);
		characterPosing = new CharacterPosing(botControl, splinePrefab, animate, animateTime);
	}
	
	void Update () {
		jewelryPosing.Update();
		characterPosing.Update();
	}

	/// <summary>
	/// Returns true without work when not dirty. On failure the flag stays set, so the next call
	/// re-runs both analyses.
	/// </summary>
	public bool AnalyzePose (){
		bool success = false;
		if(botControl.IsDirtyForPosing()){
			bool jewSuccess = jewelryPosing.AnalyzePose();
			bool chaSuccess = characterPosing.AnalyzePose();
			if(jewSuccess && chaSuccess){
				botControl.SetIsDirtyForPosing(false);
				success = true;
			}else{
				Debug.LogError("Analysis Failed Jewelry: " + jewSuccess + " Character: " + chaSuccess);
			}
		}else{
			success = true;
		}
		return success;
	}

	public void SavePose(string filename, bool character){
		if(!AnalyzePose()){ return; }
		if(character){
			characterPosing.SavePose(filename);
		}else{
			jewelryPosing.SavePose(filename);
		}
	}

	/// <summary>
	/// The filename is passed to both helpers, since nothing here records which kind of pose it
	/// holds.
	/// </summary>
	public void Remove(string filename){
		characterPosing.Remove(filename);
		jewelryPosing.Remove(filename);
	}


	public void PoseFromFile(string filename){
		if(!AnalyzePose()){ return; }
		TelretorData.Pose pose = LoadPoseDataFromResources(filename);
		// Any type other than CHARACTER is handled as a jewelry pose.
		if(pose.Type == TelretorData.Pose.PoseType.CHARACTER){
			characterPosing.ApplyPose(pose, filename);
		}else{
			jewelryPosing.ApplyPose(pose, filename);
		}
	}

	private TelretorData.Pose LoadPoseDataFromResources(string filename){
		if(filename.StartsWith("Resources/")){
			// Substring(10) drops the 10-character "Resources/" prefix, so "Resources/wave" loads
			// "Poses/wave".
			filename = filename.Substring(10);
			return ProtoLoader.loadObjectFromResources<TelretorData.Pose>("Poses/" + filename);
		} else {
			return ProtoLoader.loadObjectFromPath<TelretorData.Pose>(filename);			
		}
	}
}
