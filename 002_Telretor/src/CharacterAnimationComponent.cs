/*
 * Holds one CharacterAnimation per GameObject, created empty or from a JSON string around the
 * component's poser, and drives it frame by frame. PlayAnimation caches the keyframes before
 * starting playback, and Update advances the animation by the frame time only while its playing
 * flag is set.
 */
using UnityEngine;

public class CharacterAnimationComponent : MonoBehaviour {
	
	private CharacterAnimation currentAnimation;
	private CharacterPosing poser;

	public CharacterAnimation GetCurrentAnimation() {
		return currentAnimation;
	}

	/// <summary>
	/// Expects CreateNewAnimation or LoadAnimation to have run first, because unlike the play and
	/// pause calls it has no null check.
	/// </summary>
	public CharacterAnimationKeyframe GetCurrentKeyframe() {
		return currentAnimation.currentKeyframe;
	}

	public CharacterAnimationKeyframe GetTargetKeyframe() {
		return currentAnimation.targetKeyframe;
	}

	public void CreateNewAnimation() {
		currentAnimation = new CharacterAnimation(ref poser);
	}

	public void LoadAnimation(string json) {
		currentAnimation = new CharacterAnimation(ref poser, json);
	}

	public void PlayAnimation() {
		if(currentAnimation == null) return;
		currentAnimation.CacheKeyframes();
		currentAnimation.PlayAnimation();
	}

	public void TogglePauseAnimation() {
		if(currentAnimation == null) return;
		currentAnimation.TogglePauseAnimation();
	}

	void Start () {
	}
	

	void Update () {
		if(currentAnimation != null && currentAnimation.playing == true) {
			currentAnimation.UpdateAnimation(Time.deltaTime);
		}
	}

}
