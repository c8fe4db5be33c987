/*
 * A header cell that stays in pressed colors while open.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrintSettingsMenuCell : PrintSettingsCell 
{
	public bool IsOpened = false;

	public void InitWithTitle(string title)
	{
		Title.text = title;
	}

	public void Open()
	{
		// This keeps pointer up from clearing the highlight until Close runs.
		IsInteractable = false;
		Highlight();
	}

	public void Close()
	{
		IsInteractable = true;
		UnHighlight();
	}
}
