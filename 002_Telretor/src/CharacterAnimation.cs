/*
 * Stores a character animation as named, timed keyframes that point at pose files, and reads or
 * writes it as JSON through MiniJSON dictionaries. Each keyframe's normalized time places it as a
 * fraction of the animation's duration. PlayAnimation must run before UpdateAnimation: it sets the
 * first keyframe pair and segment length that each later update uses. UpdateAnimation then
 * advances time, moves to the next pair once a segment is used up, and passes the two keyframes
 * and a 0 to 1 fraction to the CharacterPosing given to the constructor.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// This class is used to save keyframes as JSON intuitively (has string), is not stored inside Unity Inspector. Will not be memcpy safe.
/// </summary>
[Serializable]
public class CharacterAnimationKeyframe {
	
	public string poseFilename;
	/// <summary>
	/// Fraction of the duration at which this keyframe sits; CalculateEndTime multiplies it by
	/// duration to get seconds.
	/// </summary>
	public float normalizedTime;

	[UnityEngine.HideInInspector]
	public bool foldout; //used for GUI editing only.
	
	public CharacterAnimationKeyframe() {
		
	}

	public CharacterAnimationKeyframe(string poseFilename, float normalizedTime) {
		this.poseFilename = poseFilename;
		this.normalizedTime = normalizedTime;
	}

	public CharacterCachedKeyframe GetCachedKeyframeData() {
		return null;
	}

	public void CacheKeyframe(CharacterPosing poser) {
	}

	public Dictionary<string, object> ParametersAsDict() {
		// Keys match the ones the JSON constructor reads, so a saved animation loads back the
		// same.
		return new Dictionary<string, object>{			
			{"poseFilename", poseFilename}, 
			{"normalizedTime", normalizedTime},
		};
	}
}

/// <summary>
/// This class is used to save animations as JSON intuitively (animations consist of keyframes and have strings), is not stored inside Unity Inspector. Will not be memcpy safe.
/// </summary>
[Serializable]
public class CharacterAnimation {
	
	public string animationName;
	public float duration;
	public bool looping;

	public List<CharacterAnimationKeyframe> keyframes = new List<CharacterAnimationKeyframe>();

	public CharacterAnimation(ref CharacterPosing analyzer) {
		poser = analyzer;
	}

	public CharacterAnimation(ref CharacterPosing analyzer, string jsonString) {
		poser = analyzer;

		// The top-level JSON object must hold animationName, duration, looping and a keyframes
		// array; a missing key makes the dictionary indexer throw.
		Dictionary<string, object> dict = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;

		animationName = System.Convert.ToString(dict["animationName"]);
		duration = System.Convert.ToSingle(dict["duration"]);
		looping = System.Convert.ToBoolean(dict["looping"]);

		List<System.Object> keyArray = dict["keyframes"] as List<System.Object>;
		for(int i = 0; i < keyArray.Count; i++) {
			Dictionary<string, object> keyframeDict = keyArray[i] as Dictionary<string, object>;
			keyframes.Add(new CharacterAnimationKeyframe(System.Convert.ToString(keyframeDict["poseFilename"]), 
				System.Convert.ToSingle(keyframeDict["normalizedTime"])));
		}
	}

	public CharacterAnimationKeyframe currentKeyframe;
	public CharacterAnimationKeyframe targetKeyframe;
	public bool playing;
	public float currentTime;
	private float targetTime;
	private bool paused;
	private int currentKeyframeID;
	private CharacterPosing poser;

	/// <summary>
	/// After the last keyframe this wraps to the first, so a looping animation blends back to its
	/// start; with one keyframe it returns that keyframe itself.
	/// </summary>
	private CharacterAnimationKeyframe GetNextKeyframe(int keyframeID) {
		if(keyframeID < keyframes.Count - 1)
			return keyframes[keyframeID + 1];
		else {
			return keyframes[0];
		}
	}

	public void AddKeyframe() {
		keyframes.Add(new CharacterAnimationKeyframe());
	}

	private void CalculateEndTime() {
		if(currentKeyframeID < keyframes.Count - 1) {
			// Segment length in seconds, e.g. duration 2, current 0.25 and target 0.75 give 1.0.
			targetTime = duration * targetKeyframe.normalizedTime - duration * currentKeyframe.normalizedTime;
		}
		else {
			// Wrap-around segment from the last keyframe back to the first, e.g. duration 2,
			// current 0.75 and target 0.0 give 2 - 1.5 + 0 = 0.5.
			targetTime = duration - (duration * currentKeyframe.normalizedTime) + (duration * targetKeyframe.normalizedTime);
		}
	}

	private void AdvanceKeyframeID() {
		currentKeyframeID++;
		if(currentKeyframeID == keyframes.Count)
			currentKeyframeID = 0;
	}

	private bool IsAnimationComplete() {
		// With three keyframes and no looping, play covers 0 to 1 and 1 to 2, then stops when the
		// ID reaches 2.
		return ( (!looping) && (currentKeyframeID == (keyframes.Count - 1)));
	}

	public bool CanPlayAnimation() {
		return keyframes.Count > 0;
	}

	/// <summary>
	/// Throws on an empty keyframe list, so check CanPlayAnimation first; the paused flag is left
	/// as it was.
	/// </summary>
	public void PlayAnimation() {
		currentKeyframeID = 0;
		currentKeyframe = keyframes[currentKeyframeID];
		targetKeyframe = GetNextKeyframe(currentKeyframeID);
		CalculateEndTime();
		currentTime = 0.0f;
		playing = true;
	}
		
	public void TogglePauseAnimation() {
		paused = !paused;
	}

	public void UpdateAnimation(float frameDelta) {
		if(playing == false || (paused == true)) return;
		
		currentTime += frameDelta;

		if(currentTime > targetTime) {
			AdvanceKeyframeID();
			if(IsAnimationComplete() == false) {
				currentKeyframe = targetKeyframe;
				targetKeyframe = GetNextKeyframe(currentKeyframeID);

				// Overshoot carries into the next segment, e.g. targetTime 0.5 and currentTime 0.6
				// leave 0.1.
				currentTime -= targetTime;

				CalculateEndTime();
			}
			else {
				playing = false;
				// Clamping makes the fraction exactly 1, holding the final pose.
				currentTime = targetTime;
			}
		}
		
		float normalizedCurrentAnimationTime = currentTime/targetTime;

		poser.PoseFromInterpolatedCachedKeyframes(currentKeyframe.GetCachedKeyframeData(),
		                                               targetKeyframe.GetCachedKeyframeData(),
		                                               normalizedCurrentAnimationTime);
	}


	//Saving/Loading animation to/from JSON trivial
	public string SerializeToJSON() {
		List<Dictionary<string, object>> keyframesList = new List<Dictionary<string, object>>();
		for(int i = 0; i < keyframes.Count; i++) {
			keyframesList.Add(keyframes[i].ParametersAsDict());
		}

		var dict = new Dictionary<string, object>{
			
			{"animationName", animationName}, 
			{"duration", duration},
			{"looping", looping},
			{"keyframes", keyframesList}
		};

		return MiniJSON.Json.Serialize(dict);
	}

	public void CacheKeyframes() {
		for(int i = 0; i < keyframes.Count; i++) {
			keyframes[i].CacheKeyframe(poser);
		}
	}
}
