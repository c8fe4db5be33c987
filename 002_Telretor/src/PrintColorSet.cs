/*
 * Holds a list of materials and the index of the active one, starting at 0. SetActiveIndex logs an
 * error and keeps the old index when given an out-of-range value.
 */
using UnityEngine;

public class PrintColorSet : MonoBehaviour
{
	public Material[] colorMaterials;

	int activeIndex;

	public Material GetActiveMaterial()
	{
		if (activeIndex >= 0 && activeIndex < colorMaterials.Length)
		{
			return colorMaterials[activeIndex];
		}

		return null;
	}

	public int GetActiveIndex()
	{
		return activeIndex;
	}

	public Material GetMaterial(int idx)
	{
		return colorMaterials[idx];
	}

	public void SetActiveIndex(int index)
	{
		if (index >= 0 && index < colorMaterials.Length)
		{
			activeIndex = index;
		}
		else
		{
			Debug.LogError("Tried to set invalid color index: " + index);
		}
	}
}
