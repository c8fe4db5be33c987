/*
 * Builds a faint procedural ring mesh for this object at start and drives its Animator from
 * application mode changes. Start creates the geometry and subscribes to
 * ApplicationStateChangeEvent, after which each event sets the Animator's Run flag; ShowBorder
 * toggles visibility through the MeshRenderer.
 */
using UnityEngine;

public class ModelModeBorder : MonoBehaviour 
{
		private Mesh m_degreeMesh;
		private Texture2D m_degreeTexture;
		public GameObject m_gridCube;
		private Vector3 m_safePos;
		bool m_legalPos = false;
	
		void Start ()
		{
				m_gridCube = GameObject.FindGameObjectWithTag (Tags.GRID_CUBE);

				CreateRadiantGeometry ();

				EventMessenger.AddListener<ApplicationStateChangeEvent>(OnApplicationModeChanged);
		}

		public void OnApplicationModeChanged (ApplicationStateChangeEvent eventInfo)
		{
				// Run is true only when the target mode is Play, and every other mode turns it
				// off; this needs an Animator on the same object.
				if(eventInfo.toMode == Modes.Play)
				{
						GetComponent<Animator>().SetBool ("Run", true);
				}
				else
				{
						GetComponent<Animator>().SetBool ("Run", false);
				}
		}

		void CreateRadiantGeometry ()
		{
				int width = 256;
				int height = 256;
				m_degreeTexture = ProceduralTexGen.Initialize (width, height);
				// An alpha of 0.1 keeps the texture mostly see-through, while the material colour
				// stays opaque white.
				ProceduralTexGen.Fill (m_degreeTexture, new Color (1, 1, 1, 0.1f));

				ProceduralTexGen.Finalize (m_degreeTexture);

				int submeshCount = 1;
				Material tempMat = new Material (Shader.Find ("Custom/Unlit-Transparent-NoCulling"));
				Color defaultColor = new Color (1, 1, 1, 1);
				tempMat.SetTexture ("_MainTex", m_degreeTexture);
				tempMat.SetColor ("_Color", defaultColor);
	
				Material[] tempMatArray = new Material[submeshCount];

				for (int i=0; i<submeshCount; ++i) {
						tempMatArray [i] = tempMat;
				}

				m_degreeMesh = ProceduralGeoGen.Initialize (gameObject, submeshCount, tempMatArray);
				ProceduralGeoGen.CreatePieGeometry (m_degreeMesh, new Vector3 (0, 0.01f, 0), 100, 1, 10, 2 * Mathf.PI, 0, transform.up);

				ProceduralGeoGen.Finalize (gameObject, m_degreeMesh, false);
		}
			
		public void ShowBorder (bool state)
		{
				GetComponent<MeshRenderer>().enabled = state;
		}
}
