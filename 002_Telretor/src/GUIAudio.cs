/*
 * Looks up sounds by name in parallel arrays, where clipNames[i] matches clips[i] and volumes[i].
 * Play uses the first match and does nothing without one; the getters return null or 0.
 */
using UnityEngine;

public class GUIAudio : MonoBehaviour {
	public string[] clipNames;
	public AudioClip[] clips;
	public float[] volumes;
	
	public void Play(string clip)
	{
		for (int i=0;i<clipNames.Length; i++)
		{
			if (clip==clipNames[i])
			{
				this.GetComponent<AudioSource>().PlayOneShot(clips[i], volumes[i]);
				break;
			}
		}
	}
	
	public AudioClip GetClip(string clip)
	{
		for (int i=0;i<clipNames.Length; i++)
		{
			if (clip==clipNames[i])
			{
				return clips[i];
			}
		}
		
		return null;
	}
	
	public float GetVolume(string clip)
	{
		for (int i=0;i<clipNames.Length; i++)
		{
			if (clip==clipNames[i])
			{
				return volumes[i];
			}
		}
		
		return 0;
	}
}
