/*
 * Shows a height readout beside the parent object while the app is in print mode. Start creates a
 * hidden copy of the DimensionEffect prefab under this object and subscribes to two events.
 * Entering print mode calls Init, which measures the parent's part meshes, places and sizes the
 * top and bottom plates and writes the text. UpdateScale rewrites the text using the height stored
 * by the last Init. Open, Close and the print-mode-enter event only toggle visibility, and Close
 * also re-enables a Projector under the parent.
 */
using UnityEngine;

public class DisplayDimensions : MonoBehaviour
{
    private const float m_magicScaleConstant = 5f;

    private GameObject m_dimensionsPrefab;
    private GameObject m_dimensionObject;
    private float m_scale;
    private Bounds m_currentBound;

	// Use this for initialization
	void Start ()
    {
        m_scale = 1.0f;
        m_dimensionsPrefab = Resources.Load("Prefabs/DimensionEffect") as GameObject;
        // The instance is made only here, so every other method needs Start to have run first or
        // m_dimensionObject is null.
        m_dimensionObject = Instantiate(m_dimensionsPrefab);
        m_dimensionObject.transform.SetParent(gameObject.transform);
        m_dimensionObject.SetActive(false);

        EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationStateChange);
        EventMessenger.AddListener<PrintModeEnterEvent>(OnPrintModeEnter);
	}

    public void OnPrintModeEnter(PrintModeEnterEvent e)
    {
        m_dimensionObject.SetActive(!e.state);
    }

    public void OnApplicationStateChange(ApplicationStateChangeEvent eventInfo)
    {
        if (eventInfo.toMode == Modes.Print)
        {
            Init();
        }

        if (eventInfo.fromMode == Modes.Print)
        {
            m_dimensionObject.SetActive(false);
        }
    }
    
    public void Close()
    {
        m_dimensionObject.SetActive(false);

        Projector temp = transform.parent.gameObject.GetComponentInChildren<Projector>();
        if (temp != null)
        {
            temp.enabled = true;
        }
    }

    public void Open()
    {
        m_dimensionObject.SetActive(true);
    }

    public void UpdateScale(float scale)
    {
        m_scale = scale;
        UpdateText();
    }

    void UpdateText()
    {
        Transform centerTrans = m_dimensionObject.transform.Find("Center");
        TextMesh centerText = centerTrans.gameObject.GetComponent<TextMesh>();

        // This uses the height from the last Init, so before any Init it reads 0.0; for example,
        // scale 1 and height 2 give 2 * 5 = 10.0 cm and 10 / 2.54 = 3.9 in.
        float centimeters = m_scale * (m_currentBound.size.y * m_magicScaleConstant);
        float inches = centimeters / 2.54f;

        centerText.text = centimeters.ToString("0.0") + " " + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_CENTIMETERS") + "\n";
        centerText.text = centerText.text + inches.ToString("0.0") + " " + TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_OTHER_INCHES");
    }

    public void Init()
    {

        m_dimensionObject.SetActive(true);
        Transform topTrans = m_dimensionObject.transform.Find("Top/plate");
        Transform topPlate = topTrans.Find("plate");

        Transform bottomTrans = m_dimensionObject.transform.Find("Bottom/plate");
        Transform bottomPlate = bottomTrans.Find("plate");

        // The bounds must be measured before the plates and the object are placed, because both
        // use its size and center.
        m_currentBound = CalculateAABB(transform.parent.gameObject);
        topTrans.localPosition = new Vector3(0, m_currentBound.size.y * 0.5f, 0);
        bottomTrans.localPosition = new Vector3(0, m_currentBound.size.y * 0.5f, 0);

        // The readout sits 1.2 units along world x from the parent's pivot and is vertically
        // centered on the measured parts.
        m_dimensionObject.transform.position = new Vector3(transform.parent.position.x + 1.2f, m_currentBound.center.y, m_currentBound.center.z);
        bottomPlate.localScale = new Vector3(2, m_currentBound.size.y * 0.4f, 1.0f);
        topPlate.localScale = new Vector3(2, m_currentBound.size.y * 0.4f, 1.0f);
        
        UpdateText();
    }

    Bounds CalculateAABB(GameObject go)
    {
        // The rotation is reset so renderer bounds are taken in the object's unrotated frame, and
        // it is restored before returning.
        Quaternion currentRotation = go.transform.rotation;
        go.transform.rotation = Quaternion.identity;

        // Starting at the object's position with zero size keeps the pivot inside the result, even
        // when there are no parts.
        Bounds bounds = new Bounds(go.transform.position, Vector3.zero);
        for (int j = 0; j < go.transform.childCount; j++)
        {
            Transform child = go.transform.GetChild(j);
            // This skips the child that holds this component and any child without PartControl, so
            // only parts are measured.
            if (child.gameObject == gameObject)
                continue;

            if (child.GetComponent<PartControl>() == null)
                continue;
            
            MeshRenderer[] children = child.gameObject.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < children.Length; i++)
            {
                bounds.Encapsulate(children[i].bounds.min);
                bounds.Encapsulate(children[i].bounds.max);
            }
        }

        go.transform.rotation = currentRotation;
        return bounds;
    }
}
