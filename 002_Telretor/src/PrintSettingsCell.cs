/*
 * A pressable, selectable list row. When interactable, pointer down switches it to pressed colors,
 * pointer up restores normal colors, and a click raises OnPrintSettingsCellClickHandler with the
 * cell. Select and Unselect show or hide the checkmark, then repaint through Highlight or
 * UnHighlight. Those two methods read the shared IsHighlighted and IsSelected flags to pick the
 * checkmark color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PrintSettingsCell : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	public Text Title;
	public Image Divider;
	public Image Container;
	public Image Checkmark;
	
	public bool IsSelected = false;
	public bool IsInteractable = true;
	public bool IsHighlighted = false;
	
	[SerializeField]
	protected Color DividerColor;
	[SerializeField]
	protected Color ButtonPressedColor;

	public delegate void PrintSettingsCellDelegate(PrintSettingsCell cell);
	/// <summary>
	/// This is raised only on a click while IsInteractable is true, so a cell with no subscribers
	/// ignores clicks.
	/// </summary>
	public event PrintSettingsCellDelegate OnPrintSettingsCellClickHandler;



	private void Start()
	{

	}

	#region UI Handling
	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if( IsInteractable )
		{
			Highlight();
		}
	}
	
	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if( IsInteractable )
		{
			UnHighlight();
		}
	}
	
	public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if( IsInteractable && OnPrintSettingsCellClickHandler != null )
		{
			OnPrintSettingsCellClickHandler(this);
		}
	}
	
	public void Highlight()
	{
		IsHighlighted = true;

		Title.color = Color.white;
		Divider.color = ButtonPressedColor;
		Container.color = ButtonPressedColor;

		// The checkmark is recolored only when selected, because Unselect hides it.
		if(Checkmark != null && IsSelected) {
			Checkmark.color = Color.white;
		}
	}
	
	public void UnHighlight()
	{
		IsHighlighted = false;

		Title.color = Color.grey;
		Divider.GetComponent<Image>().color = DividerColor;
		Container.color = Color.white;

		if(Checkmark != null && IsSelected) {
			Checkmark.color = ButtonPressedColor;
		}
	}
	#endregion

	/// <summary>
	/// Without a Checkmark, the call does nothing and IsSelected is left unchanged.
	/// </summary>
	public void Select()
	{
		if(Checkmark != null)
		{
			IsSelected = true;
			Checkmark.gameObject.SetActive(true);		
			// The cell repaints in its current press state so the checkmark color matches: white
			// while pressed, ButtonPressedColor otherwise.
			if (IsHighlighted)
			{
				Highlight();
			}
			else
			{
				UnHighlight();
			}
		}
    }
	
	public void Unselect()
	{
		if(Checkmark != null)
		{
			IsSelected = false;
			Checkmark.gameObject.SetActive(false);		
			if (IsHighlighted)
			{
				Highlight();
			}
			else
			{
				UnHighlight();
			}
		}
    }
	
}
