/*
 * Shows the EULA one page at a time in a scroll view, reading only the GoogleEULA list. Each page
 * change destroys the container's children and adds a new Text from the prefab holding that page's
 * text, then waits a frame and scrolls back to the top. The previous and next handlers keep the
 * page index between 0 and the page count minus one, refresh the "n/total" indicator, and turn off
 * the button that would go past either end.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TermsAndConditions : MonoBehaviour {

	[SerializeField] private ScrollRect ScrollView;
	[SerializeField] private GameObject ScrollViewContainer;
	[SerializeField] private List<TextAsset> AppleEULA;
	[SerializeField] private List<TextAsset> GoogleEULA;
	[SerializeField] private GameObject PageContainer;
	[SerializeField] private Button NextEULAButton;
	[SerializeField] private Button PreviousEULAButton;
	[SerializeField] private Text PageIndicator;
	[SerializeField] private Text LegalPageFieldPrefab;
	/// <summary>
	/// Zero-based index into GoogleEULA that starts at 0; the indicator shows it plus one.
	/// </summary>
	private int CurrentEULAPage;

    void Awake()
    {
        // With three pages this shows "1/3".
        PageIndicator.text = (CurrentEULAPage + 1).ToString() + "/" + GetNumberOfEULAPages().ToString();
        StartCoroutine(UpdateTermsAndConditions());
    }

    private IEnumerator UpdateTermsAndConditions()
	{
		CleanTextField();
        // Needs at least one page: with an empty list this index is out of range and throws.
        TextAsset page = GoogleEULA[CurrentEULAPage];

        if(page != null && LegalPageFieldPrefab != null)
		{
			Text textField = Instantiate(LegalPageFieldPrefab);
			textField.transform.SetParent(ScrollViewContainer.transform, false);
            textField.text = page.text;
		}
		
		// Wait for 1 frame until the render is complete, and scroll the scrollview 
		// to the top after a Legal Page change
		yield return null;
        ScrollView.verticalNormalizedPosition = 1f;
    }
	
	private int GetNumberOfEULAPages()
	{
		return GoogleEULA.Count;
	}

	/// <summary>
	/// Method for handling previous EULA page button
	/// </summary>
	public void PreviousEULAPageButtonHandler()
	{
		if(CurrentEULAPage > 0)
		{
			CurrentEULAPage--;
			PageIndicator.text = (CurrentEULAPage + 1).ToString() + "/" + GetNumberOfEULAPages().ToString();
			StartCoroutine(UpdateTermsAndConditions());
			NextEULAButton.interactable = true;
			// Going from index 1 to 0 turns off Previous, because 0 > 0 is false.
			PreviousEULAButton.interactable = CurrentEULAPage > 0 ? true : false;
		}
	}
	
	/// <summary>
	/// Method for handling next EULA page button
	/// </summary>
	public void NextEULAPageButtonHandler()
	{            
		if(CurrentEULAPage < GetNumberOfEULAPages() - 1)
		{
            CurrentEULAPage++;
            PageIndicator.text = (CurrentEULAPage + 1).ToString() + "/" + GetNumberOfEULAPages().ToString();
            StartCoroutine(UpdateTermsAndConditions());
            PreviousEULAButton.interactable = true;
			// With three pages, going from index 1 to 2 turns off Next, because 2 < 2 is false.
			NextEULAButton.interactable = CurrentEULAPage < GetNumberOfEULAPages() - 1 ? true : false;
		}
	}
	
	private void CleanTextField()
	{
		if(ScrollViewContainer != null)
		{
			foreach(Transform trans in ScrollViewContainer.transform)
			{
				// Unity destroys objects at the end of the frame, so the old text stays in place
				// until then.
				Destroy(trans.gameObject);
			}
		}
	}
}
