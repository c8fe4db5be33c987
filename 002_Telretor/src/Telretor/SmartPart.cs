/*
 * Lets a procedural part expose named float parameters and keeps its MeshFilter showing the mesh
 * built from them. Subclasses create parameters in InitializeVars through AddVar and return the
 * mesh output from OutMesh. Start runs Initialize, connects that output to a private mesh node,
 * and builds the UI. SmartPartUIManager holds matching arrays of labels, sliders and input fields,
 * and ShowUI binds each visible parameter to the next usable slot, so edits from either control
 * are written to the parameter. LateUpdate checks every frame whether the produced mesh differs
 * from the displayed one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Telretor.Procedural;

namespace Telretor {

public class SmartPartVar {
  public bool Hidden;
  public float Min;
  public float Max;
  public string Name;
  public bool WholeNumbers;

  /// <summary>
  /// Writes go to the node's input and reads come from its output, so Value returns what the node
  /// produces from the written value.
  /// </summary>
  private ValueNode<float> val = new ValueNode<float>(0.0f);

  public SmartPartVar(string name, float min, float max, float value) {
    Name = name;
    Min = min;
    Max = max;
    val.InValue.Value = value;
  }

  public In<float> InValue {
    get { return val.InValue; }
  }

  public Out<float> OutValue {
    get { return val.OutValue; }
  }

  public float Value {
    get { return val.OutValue.Value; }
    set { val.InValue.Value = value; }
  }
}

public abstract class SmartPart : MonoBehaviour {

  /// <summary>
  /// Kept in creation order, and that order decides which UI slot each parameter gets.
  /// </summary>
  protected readonly List<SmartPartVar> smartVars = new List<SmartPartVar>();

  public SmartPartUIManager uiManager;

  private ValueNode<Mesh> meshNode = new ValueNode<Mesh>(null);

  // INITIALIZATION

  private void Start() {
    Initialize();
    Out<Mesh> outMesh = OutMesh();
    if (outMesh != null)
      Node.Connect(outMesh, meshNode.InValue);
    ShowUI();
  }

  bool initialized = false;
  /// <summary>
  /// The guard means subclass variables are added only once, even if another script calls
  /// Initialize before Start.
  /// </summary>
  public void Initialize() {
    if (!initialized) {
      InitializeVars();
      initialized = true;
    }
  }

  protected abstract void InitializeVars();

  protected abstract Out<Mesh> OutMesh();

  public SmartPartVar AddVar(string name, float min, float max, float value) {
    SmartPartVar var = new SmartPartVar(name, min, max, value);
    smartVars.Add(var);
    return var;
  }

  /// <summary>
  /// Linear search that returns the first variable with a matching name, or null; AddVar does not
  /// reject duplicate names.
  /// </summary>
  public SmartPartVar GetVar(string name) {
    foreach (SmartPartVar var in smartVars)
      if (var.Name == name)
        return var;
    return null;
  }

  private void LateUpdate() {
    CheckMesh();
  }

  public void CheckMesh() {
    MeshFilter mf = GetComponent<MeshFilter>();
    if (mf != null) {
      Mesh newMesh = meshNode.OutValue.Value;
      // Comparing with sharedMesh and assigning only on a change avoids reassigning the mesh every
      // frame.
      if (mf.sharedMesh != newMesh)
        mf.mesh = meshNode.OutValue.Value;
    }
  }

  // UI

  public void ShowUI() {

    if (uiManager == null)
      return;

    uiManager.HideAllControls();

    // A single slot index is shared by the sliders, input fields and labels arrays, so one
    // parameter uses the same position in each.
    int idx = 0;
    foreach (Slider s in uiManager.sliders) {
      // Old listeners are cleared first, so calling ShowUI again does not leave earlier parameters
      // bound to the controls.
      s.onValueChanged.RemoveAllListeners();
    }
    foreach (InputField f in uiManager.valueFields) {
      f.onEndEdit.RemoveAllListeners();
    }

    foreach (SmartPartVar var in smartVars) {

      if (var.Hidden)
        continue;

      Slider slider = null;
      InputField valueField = null;
      System.Func<bool> fetchControls = () => {
        bool found = false;
        if (idx < uiManager.sliders.Length) {
          slider = uiManager.sliders[idx];
          found = true;
        }
        if (idx < uiManager.valueFields.Length) {
          valueField = uiManager.valueFields[idx];
          found = true;
        }
        return found;
      };
      // Skips slots whose slider and field entries are both null, and stops at a slot with a
      // control or once idx is past the end of both arrays. Example: sliders of length 2 with
      // entry 0 null and no fields makes idx advance to 1.
      while (fetchControls() && slider == null && valueField == null)
        idx++;

      // No slots remain, so this parameter and all later ones get no controls.
      if (slider == null && valueField == null)
        break;

      // Copied into a local for the listeners to capture.
      SmartPartVar thisVar = var;

      if (slider) {
        uiManager.ShowControl(slider);
        
        slider.minValue = var.Min;
        slider.maxValue = var.Max;
        slider.value = var.Value;
        slider.onValueChanged.AddListener(delegate(float value) {
          thisVar.Value = value;
          if (valueField)
            valueField.text = thisVar.Value.ToString();
        });
        slider.wholeNumbers = var.WholeNumbers;
      }

      if (valueField) {
        uiManager.ShowControl(valueField);
        valueField.contentType = var.WholeNumbers ? InputField.ContentType.IntegerNumber : InputField.ContentType.DecimalNumber;
        valueField.text = var.Value.ToString();
        valueField.onEndEdit.AddListener(delegate(string text) {
          float parsed;
          if (!float.TryParse(text, out parsed))
            parsed = thisVar.Value;
          // Unparseable text falls back to the current value, then the result is clamped to
          // Min..Max; typing 150 for a range of 0 to 100 stores 100 and rewrites the field.
          float val = Mathf.Min(Mathf.Max(parsed, thisVar.Min), thisVar.Max);
          thisVar.Value = val;
          valueField.text = val.ToString();
          if (slider)
            slider.value = val;
        });
      }

      if (idx < uiManager.labels.Length) {
        Text label = uiManager.labels[idx];
        uiManager.ShowControl(label);
        label.text = var.Name;
      }

      idx++;
    }

  }

}

public class SmartPartUIManager : MonoBehaviour {

  public Text[] labels;
  public Slider[] sliders;
  public InputField[] valueFields;

  private void Start() {
    HideAllControls();
  }

  /// <summary>
  /// Only Image and Text components are toggled, recursively through all children, so the
  /// GameObjects themselves stay active while hidden.
  /// </summary>
  private void SetObjectEndabled(GameObject obj, bool enabled) {
    Image image = obj.GetComponent<Image>();
    if (image)
      image.enabled = enabled;
    Text text = obj.GetComponent<Text>();
    if (text)
      text.enabled = enabled;
    for (int i = 0; i < obj.transform.childCount; i++) {
      Transform child = obj.transform.GetChild(i);
      SetObjectEndabled(child.gameObject, enabled);
    }
  }

  public void HideControl(Component control) {
    GameObject go = control.gameObject;
    SetObjectEndabled(go, false);
  }

  public void ShowControl(Component control) {
    GameObject go = control.gameObject;
    SetObjectEndabled(go, true);
  }

  public void HideAllControls() {
    foreach (Slider slider in sliders) {
      HideControl(slider);
    }
    foreach (Text label in labels) {
      HideControl(label);
    }
    foreach (InputField valueField in valueFields) {
      HideControl(valueField);
    }
  }

}

}
