/*
 * An option row whose title and background sprite depend on its position in a list.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PrintSettingsOptionCell : PrintSettingsCell 
{
	public enum Order
	{
		First,
		Middle,
		Last,
		Single
	}
	
	[SerializeField]
	private Sprite FirstOrderBackground;
	[SerializeField]
	private Sprite LastOrderBackground;
	[SerializeField]
	private Sprite SingleOrderBackground;

	public void InitWithTitle(string title, Order order)
	{
		Title.text = title;
		// Order.Middle has no case, so the Container keeps whatever sprite it already has.
		switch(order){
		case Order.First:
			Container.sprite = FirstOrderBackground;
			break;
		case Order.Last:
			Container.sprite = LastOrderBackground;
			break;
		case Order.Single:
			Container.sprite = SingleOrderBackground;
			break;
		}
	}

	private void Start()
	{

	}
}
