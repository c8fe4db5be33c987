/*
 * Puts delete, duplicate and edit sprite buttons over a selected object, fades its sprites with
 * DOTween, and turns screen taps into button callbacks. Edit and duplicate can be disabled, which
 * greys their sprite and makes their hit tests return false; delete has no such switch. Each hit
 * test casts a ray from the main camera through the tap point against the sprite's bounds. Dealloc
 * stops tweens, then destroys the child sprites and this object.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class SelectionIndicator : MonoBehaviour
{
	[SerializeField] private SpriteRenderer DeleteButton;
	[SerializeField] private SpriteRenderer DuplicateButton;
	[SerializeField] private SpriteRenderer EditButton;

	/// <summary>
	/// Tint for a disabled edit or duplicate button; enabling sets the colour back to white.
	/// </summary>
	private Color ButtonDisableColor = new Color(0.74509805f, 0.74509805f, 0.74509805f, 255);

	/// <summary>
	/// Flags start true, so the first Disable call greys the button and repeated calls do nothing.
	/// </summary>
	private bool IsDuplicatingEnable = true;
	private bool IsEditingEnable = true;

	public void DisableEditButton() {
		if (IsEditingEnable) {
			IsEditingEnable = false;
			this.EditButton.color = ButtonDisableColor;
		}
	}

	public void EnableEditButton() {
		if (!IsEditingEnable) {
			IsEditingEnable = true;
			this.EditButton.color = Color.white;
		}
	}

	public void DisableDuplicateButton() {
		if (IsDuplicatingEnable) {
			IsDuplicatingEnable = false;
			this.DuplicateButton.color = ButtonDisableColor;
		}
	}

	public void EnableDuplicateButton() {
		if (!IsDuplicatingEnable) {
			IsDuplicatingEnable = true;
			this.DuplicateButton.color = Color.white;
		}	
	}

	public void SetOpacity(float opacity)
	{
		// GetComponentsInChildren also returns a SpriteRenderer on this object itself. Killing
		// tweens first keeps a running fade from overwriting the alpha set here.
		foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
		{
			sprite.DOKill(false);
			this.SetOpacityForSprite(sprite, opacity);
		}
	}

	public void AnimateOpacity(float endAlpha, float time)
	{
		foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
		{
			sprite.DOKill(false);
			sprite.DOFade(endAlpha, time);
		}
	}

	public void AnimateOpacity(float startAlpha, float endAlpha, float time)
	{
		foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
		{
			sprite.DOFade(endAlpha, time);
			this.SetOpacityForSprite(sprite, startAlpha);
			sprite.DOFade(endAlpha, time);
		}
	}

	void SetOpacityForSprite(SpriteRenderer sprite, float opacity)
	{
		if(sprite != null)
		{
			// Color is a struct, so the copy is edited and assigned back; only alpha changes,
			// which keeps a disabled grey tint.
			Color spriteColor = sprite.color;
			spriteColor.a = opacity;
			sprite.color = spriteColor;
		}
	}

	public bool HitTestDeleteButton(Vector3 tapPosition, Action callback)
	{
		// Returns true only when the tap hit the button and the callback has run, so a caller can
		// stop checking the other buttons.
		if (DeleteButton != null)
		{
			if (HitTestSprite(DeleteButton, tapPosition))
			{
				callback.Invoke();
				return true;
			}
		}
		return false;
	}

	public bool HitTestDuplicateButton(Vector3 tapPosition, Action callback)
	{
		if (this.DuplicateButton != null && IsDuplicatingEnable)
		{
			if (HitTestSprite(this.DuplicateButton, tapPosition))
			{
				callback.Invoke();
				return true;
			}
		}
		return false;
	}

	public bool HitTestEditButton(Vector3 tapPosition, Action callback)
	{
		if (this.EditButton != null && IsEditingEnable)
		{
			if (HitTestSprite(EditButton, tapPosition))
			{
				callback.Invoke();
				return true;
			}
		}
		return false;
	} 

	bool HitTestSprite(SpriteRenderer sprite, Vector3 tapPosition)
	{
		if (sprite != null)
		{
			// tapPosition is treated as a screen point, and the test uses the renderer's
			// world-space axis-aligned bounds, so taps near a rotated sprite's corners can count
			// as hits.
			Ray ray = Camera.main.ScreenPointToRay(tapPosition);
			if (sprite.bounds.IntersectRay(ray))
			{
				return true;
			}
		}
		return false;
	}

	public void Dealloc()
	{
		foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
		{
			sprite.DOKill(false);
			UnityEngine.Object.Destroy(sprite.gameObject);
		}

		UnityEngine.Object.Destroy(this.gameObject);
	}
}
