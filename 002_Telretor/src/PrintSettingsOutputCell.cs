/*
 * A titled cell that also carries a Button and its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrintSettingsOutputCell : PrintSettingsCell 
{
	public Button Button;
	public Text ButtonText;

	public void InitWithTitle(string title)
	{
		Title.text = title;
	}
}
