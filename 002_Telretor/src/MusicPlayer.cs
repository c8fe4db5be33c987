using UnityEngine;

public class MusicPlayer : MonoBehaviour {
	/// <summary>
	/// Place MusicPlayer on the Telretor/Mangers object, and fill in the songs as any time.
	/// 
	/// Enable and disable in in the settings panel! 
	/// </summary>

	public		float			musicVolume;
	public		float			songPause;
	
	public		AudioClip[]		songs;
	public		AudioClip		song;
	private		int				songIndex;
	private		float			songTime;
	private		float			songTimer;
	
	private 	bool			songPlaying = false;
	public 		bool			musicOn;
	
	private AudioSource audioSource;
	
	// Use this for initialization
	public void Start () {
		audioSource = gameObject.AddComponent<AudioSource>();
		Random.seed = (int)System.DateTime.Now.Ticks;
		songIndex = Mathf.FloorToInt(Random.value * songs.Length);		
	}

	public void MusicOn()
	{
		musicOn = true;
		songPlaying = false;
		songTimer = songPause;
	}

	public void MusicOff()
	{
		audioSource.Stop();
		musicOn = false;
		songPlaying = false;
	}
	
	// Update is called once per frame
	public void Update () {
		if (musicOn)
		{
			songTimer += Time.deltaTime;
			
			if(songPlaying && songTimer >= song.length)
			{
				audioSource.Stop();
				songPlaying = false;
				songTimer = 0;
			}
			
			if(!songPlaying && songTimer >= songPause)
			{
				int tempIndex = Mathf.FloorToInt(Random.value*(songs.Length-1));
				
				songIndex = (tempIndex == songIndex)?(tempIndex+1)%songs.Length:tempIndex;
				
				song = songs[songIndex];
				if(song != null)
				{
					audioSource.PlayOneShot(song, musicVolume);
				}
				songPlaying = song != null;
				songTimer = 0;
			}
		}
	}
}
