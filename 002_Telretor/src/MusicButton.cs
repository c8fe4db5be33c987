/*
 * Toggles music on the MusicPlayer found on the object tagged MANAGERS and shows the matching
 * icon. Each toggle saves settings. Start must run before ToggleMusic, because Start is where
 * m_player is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicButton : MonoBehaviour {
	
	public Sprite m_onIcon;
	public Sprite m_offIcon;
	MusicPlayer m_player;
	public SettingsPane m_settings;

	// Use this for initialization
	void Start () {
		GameObject go = GameObject.FindWithTag(Tags.MANAGERS);
		m_player = go.GetComponent<MusicPlayer>();
		
		Image img = GetComponent<Image>();
		if (m_player.musicOn)
		{
			img.sprite = m_onIcon;
		}
		else
		{
			img.sprite = m_offIcon;
		}
	}

	public void ToggleMusic()
	{
		Image img = GetComponent<Image>();
		if (m_player.musicOn)
		{
			m_player.MusicOff();
			img.sprite = m_offIcon;
		}
		else
		{
			m_player.MusicOn();
			img.sprite = m_onIcon;
		}
		m_settings.SaveSettings();
	}
}
