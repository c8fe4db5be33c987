/*
 * Fades the scene's ambient light between colours. SwapTo and SwapToBox choose a target colour and
 * fire the Animator's "switch" trigger. Update writes the lerp from source to target by blend
 * every frame. EndOfTransition makes the target the new source.
 */
using UnityEngine;

public class AmbientTransition : MonoBehaviour {

	public float blend;
	public Color boxColor;
	Color sourceColor, targetColor;
	public float boxFog;
	public Color[] ambientList;
	public float[] fogList;
	Animator animator;
	/// <summary>
	/// -1 stands for the box colour, which is also the state after SwapToBox, so any valid index
	/// passes the repeat check in SwapTo.
	/// </summary>
	int currentIndex = -1;
	// --------------------------
	// Use this for initialization
	// --------------------------
	public void Start () {
		sourceColor = boxColor;
		animator = GetComponent<Animator>();
	}

	public void SwapTo(int index, bool instant)
	{
		if(index < 0 || index >= ambientList.Length){return;}
		if(index == currentIndex){return;}
		targetColor = ambientList[index];
		currentIndex = index;
		if(!instant)
		{
			animator.SetTrigger("switch");
		}
	}
	public void SwapToBox()
	{
		targetColor = boxColor;
		currentIndex = -1;
		animator.SetTrigger("switch");
	}
	// --------------------------
	// Update is called once per frame
	// --------------------------
	public void Update () {
		RenderSettings.ambientLight = Color.Lerp(sourceColor, targetColor, blend);
	}

	public void EndOfTransition()
	{
		RenderSettings.ambientLight = targetColor;
		sourceColor = targetColor;
	}
}
