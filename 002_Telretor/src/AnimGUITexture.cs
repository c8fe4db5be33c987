/*
 * Steps a GUITexture through the textures array by flooring a LinearInterpol value. Toggling play
 * retargets it over length seconds, to textures.Length when play is true or to 0 when it is false.
 */
using UnityEngine;

public class AnimGUITexture : MonoBehaviour {
    
    public Texture[] textures;
    public bool play;
    public float length = 1f;
	
    private LinearInterpol frameCurve;
    private bool lastPlay;

	// Use this for initialization
	public void Start () {
        frameCurve = new LinearInterpol(play ? textures.Length - 1 : 0f);
	}
	
	// Update is called once per frame
	public void Update () {
        if (lastPlay != play)
        {
            frameCurve.Set( play ? textures.Length : 0f, length);
            lastPlay = play;
        }
        // When the curve reaches textures.Length the index is one past the end, so the bounds
        // check below leaves the last frame shown.
        int frame = (int)Mathf.Floor(frameCurve.V(Time.time));
        if (GetComponent<GUITexture>() != null && frame < textures.Length && textures[frame] != null && GetComponent<GUITexture>().texture != textures[frame])
        {
            this.GetComponent<GUITexture>().texture = textures[frame];
        }
	}
}
