/*
 * Forwards a toggle to the assigned RealizerPane to show or hide its sprue UI, and hides a
 * print-sprues button.
 */
using UnityEngine;
using UnityEngine.UI;

public class SprueUI : MonoBehaviour {
	public Toggle uiToggle;
	public Button printSprueButton;
	private RealizerPane m_realizer;
	public RealizerPane realizer {
		get { return m_realizer; }
		set {
			m_realizer = value;
			// Each lambda reads the property, so without clearing, every earlier assignment would
			// add another call to the current pane per toggle change.
			uiToggle.onValueChanged.RemoveAllListeners();
			uiToggle.onValueChanged.AddListener((val) => {
				if (val) realizer.ShowSprueUI();
				else realizer.HideSprueUI();
			});
			printSprueButton.onClick.AddListener(() => realizer.PrintSprues());
			printSprueButton.gameObject.SetActive(false);
		}
	}
}
