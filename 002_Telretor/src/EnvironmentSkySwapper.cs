/*
 * Cross-fades a Skybox between six-sided sky textures that are loaded from Resources by a name
 * prefix. SwapTo only records the requested name. Update starts the change once no swap is
 * running, either at once through SwapSky or by firing the Animator's "switch" trigger.
 * StartOfSkyTransition loads the old and new textures into transitionSkybox and shows it, and
 * Update feeds blend into its "_Blend" while it is shown. EndOfSkyTransition switches back to
 * sourceSkyboxMat, which by then holds the new textures.
 */
using UnityEngine;

public class EnvironmentSkySwapper : MonoBehaviour {

	public float blend;
	public string[] skyboxes;
	public Material transitionSkybox;
	public Skybox targetSkybox;
	public Material sourceSkyboxMat;
	string targetSkyboxMat;
	string swapSkyboxMat;
	Animator animator;
	int currentIndex = -1;
	bool instant = false, swapping = false;
	// --------------------------
	// Use this for initialization
	// --------------------------
	public void Start () {
		animator = GetComponent<Animator>();
	}

	// Update is called once per frame
	public void Update () {
		if(targetSkybox.material == transitionSkybox)
		{
			targetSkybox.material.SetFloat("_Blend", blend);
		}
		// A request made during a swap waits here, and only the latest name is kept, because
		// SwapTo overwrites swapSkyboxMat.
		if(!swapping && targetSkyboxMat != swapSkyboxMat)
		{
			targetSkyboxMat = swapSkyboxMat;
			if(instant)
			{
				SwapSky();
			}
			else
			{
				animator.SetTrigger("switch");
			}

		}
	}

	public void SwapTo(int index, bool instant)
	{
		if(index < 0 || index >= skyboxes.Length){return;}
		if(currentIndex == index){return;}
		swapSkyboxMat = skyboxes[index];
		currentIndex = index;
		this.instant = instant;
	}

	public void SwapSky()
	{
		StartOfSkyTransition();
		targetSkybox.material.SetFloat("_Blend", blend);
		EndOfSkyTransition();
	}
	
	public void StartOfSkyTransition()
	{
		Texture2D up, down, left, right, front, back;
		// Lookup order for a prefix such as "Night": "NightAll" for every face; otherwise
		// "NightSide" for the four sides or one texture per side, with Up and Down loaded
		// separately.
		Texture2D all = Resources.Load<Texture2D>(targetSkyboxMat + "All");
		if(all != null)
		{
			up = all;
			down = all;
			left = all;
			right = all;
			front = all;
			back = all;
		}
		else
		{
			Texture2D side = Resources.Load<Texture2D>(targetSkyboxMat + "Side");
			left = null;
			right = null;
			front = null;
			back = null;
			if(side != null)
			{
				left = side;
				right = side;
				front = side;
				back = side;
			}
			else
			{
				left = Resources.Load<Texture2D>(targetSkyboxMat + "Left");
				right = Resources.Load<Texture2D>(targetSkyboxMat + "Right");
				front = Resources.Load<Texture2D>(targetSkyboxMat + "Front");
				back = Resources.Load<Texture2D>(targetSkyboxMat + "Back");
			}
			up = Resources.Load<Texture2D>(targetSkyboxMat + "Up");
			down = Resources.Load<Texture2D>(targetSkyboxMat + "Down");
		}
		transitionSkybox.SetTexture("_FrontTex", sourceSkyboxMat.GetTexture("_FrontTex"));
		transitionSkybox.SetTexture("_FrontTex2", front);
		transitionSkybox.SetTexture("_RightTex", sourceSkyboxMat.GetTexture("_RightTex"));
		transitionSkybox.SetTexture("_RightTex2", right);
		transitionSkybox.SetTexture("_LeftTex", sourceSkyboxMat.GetTexture("_LeftTex"));
		transitionSkybox.SetTexture("_LeftTex2", left);
		transitionSkybox.SetTexture("_BackTex", sourceSkyboxMat.GetTexture("_BackTex"));
		transitionSkybox.SetTexture("_BackTex2", back);
		transitionSkybox.SetTexture("_UpTex", sourceSkyboxMat.GetTexture("_UpTex"));
		transitionSkybox.SetTexture("_UpTex2", up);
		transitionSkybox.SetTexture("_DownTex", sourceSkyboxMat.GetTexture("_DownTex"));
		transitionSkybox.SetTexture("_DownTex2", down);
		transitionSkybox.SetFloat("_Blend", 0.0f);
		targetSkybox.material = transitionSkybox;
		
		// sourceSkyboxMat now takes the new textures, so EndOfSkyTransition shows the new sky, and
		// the next transition reads these as its old side.
		sourceSkyboxMat.SetTexture("_FrontTex", front);
		sourceSkyboxMat.SetTexture("_RightTex", right);
		sourceSkyboxMat.SetTexture("_LeftTex", left);
		sourceSkyboxMat.SetTexture("_BackTex", back);
		sourceSkyboxMat.SetTexture("_UpTex", up);
		sourceSkyboxMat.SetTexture("_DownTex", down);
		swapping = true;
	}
	
	public void EndOfSkyTransition()
	{
		targetSkybox.material = sourceSkyboxMat;
		swapping = false;
	}
}
