/*
 * Draws a jittering electric line between two points, with a looping buzz sound and a flickering
 * blue light. Callers give the two endpoints through SetPosition. Once both are known, InitLine
 * runs once to add the audio source, the light and the LineRenderer. Each Update then rebuilds the
 * vertices: the endpoints stay fixed and the interior points are randomly nudged, while the
 * light's range and intensity drift within bounds. OnDestroy stops the sound and removes the
 * components and the light object that InitLine created.
 */
using UnityEngine;

public class LightningRenderer : MonoBehaviour {

  // Lightning movement constants
  float width = 0.04f;
  /// <summary>
  /// The line has lightningSteps + 1 vertices; with 3 steps that is 4 vertices, so 2 interior
  /// points jitter.
  /// </summary>
  int lightningSteps = 3;
  /// <summary>
  /// Largest random shift in x and y for each interior vertex, in world units.
  /// </summary>
  float maxOffset = 0.1f;

  // Lightning visual constants
  Color startColor = new Color(0.5f, 0.5f, 0.5f, 1f);
  Color endColor = new Color(1f, 1f, 1f, 1f);
  Color lightColor = new Color(0.3f, 0.3f, 1f, 1f);
  float lightIntensity = 1.0f;
  /// <summary>
  /// Each frame, intensity moves by up to ±0.2 and is clamped to 1.0 ± 0.3, so it stays in [0.7,
  /// 1.3].
  /// </summary>
  float lightIntensityFlux = 0.2f;
  float lightIntensityCap = 0.3f;
  float lightRange = 1.5f;
  /// <summary>
  /// Each frame, range moves by up to ±1.0 and is clamped to 1.5 ± 1.0, so it stays in [0.5, 2.5].
  /// </summary>
  float lightRangeFlux = 1.0f;
  float lightRangeCap = 1.0f;

  LineRenderer line;

  // Key positions and sound variables
  Vector3 startPosition;
  Vector3 endPosition;
  bool startSet;
  bool endSet;
  /// <summary>
  /// Set once both endpoints have arrived; it gates drawing in Update and keeps InitLine from
  /// running twice.
  /// </summary>
  bool positionsSet;
  AudioClip sound;
  float soundVolume;
  AudioSource _audio;

  // Variable for lighting effect
  GameObject lightObject;
  Light lightningLight;

  public void InitLine(Material lightningMaterial) {
    // Setup the sound effect
    GameObject managerObject = GameObject.FindWithTag(Tags.AUDIO);
    GUIAudio manager = managerObject.GetComponent<GUIAudio>();
    sound = manager.GetClip("electronic_buzz");
    soundVolume = manager.GetVolume("electronic_buzz");
    _audio = gameObject.AddComponent<AudioSource>();
    _audio.loop = true;
    _audio.clip = sound;
    _audio.volume = soundVolume;
    _audio.Play();

    // Setup lighting effect
    // Do not setup light on PowerVR SGX 544MP devices.
    if (SystemInfo.graphicsDeviceName != "PowerVR SGX 544MP") {
      lightObject = new GameObject("Lightning Light");
      lightningLight = lightObject.AddComponent<Light>();
      lightningLight.color = lightColor;
      lightningLight.range = lightRange;
      lightningLight.intensity = lightIntensity;
      // The light only affects objects on the Default layer.
      lightningLight.cullingMask = 1 << LayerMask.NameToLayer("Default");
    }

    // Setup the lightning line
    line = gameObject.AddComponent<LineRenderer>();
    line.SetWidth(width, width);
    line.SetVertexCount(lightningSteps + 1);
    line.material = lightningMaterial;
    line.SetColors(startColor, endColor);
    // Draws the bolt at once instead of waiting a frame; positionsSet is already true here because
    // SetPosition sets it before calling InitLine.
    Update();
  }

  public void Update() {
    // line stays null until InitLine has run, so nothing is drawn before both endpoints are known.
    if (positionsSet && line != null) {
      line.SetPosition(0, startPosition);
      for (int i = 1; i < lightningSteps; i++) {

        // Points are evenly spaced along the segment; with 3 steps, i = 1 and 2 give ratios 1/3
        // and 2/3.
        var ratio = (float)i / lightningSteps;
        var position = Vector3.Lerp(startPosition, endPosition, ratio);

        // A zero-length bolt gets no jitter, so it stays a single point.
        if (startPosition != endPosition) {
          position.x += Random.Range(-maxOffset, maxOffset);
          position.y += Random.Range(-maxOffset, maxOffset);
        }

        line.SetPosition(i, position);
      }

      line.SetPosition(lightningSteps, endPosition);

      // Update lightning light if it has been loaded
      if (lightObject != null) {
        lightningLight.range += (Random.value - 0.5f) * lightRangeFlux * 2;
        lightningLight.range = Mathf.Clamp(lightningLight.range, lightRange - lightRangeCap, lightRange + lightRangeCap);
        lightningLight.intensity += (Random.value - 0.5f) * lightIntensityFlux * 2;
        lightningLight.intensity = Mathf.Clamp(lightningLight.intensity, lightIntensity - lightIntensityCap, lightIntensity + lightIntensityCap);

        // The light sits at the midpoint of the bolt.
        lightObject.transform.position = (startPosition + endPosition)/2;
      }
    }
  }

  public void SetPosition(int index, Vector3 position, Material lightningMaterial) {
    // Index 0 is the start and 1 is the end; any other index changes nothing.
    if (index == 0) {
      startPosition = position;
      startSet = true;
    } else if (index == 1) {
      endPosition = position;
      endSet = true;
    }

    // Only the first call that completes both endpoints builds the line, so lightningMaterial is
    // used only then. Later calls just move the endpoints for the next Update.
    if (startSet && endSet && !positionsSet) {
      positionsSet = true;
      InitLine(lightningMaterial);
    }
  }

  public void OnDestroy()  {
    if(_audio != null)  {
      _audio.Stop();
      Destroy (_audio);
    }

    Destroy(lightObject);
    Destroy(line);
  }
}
