/*
 * Builds a solid white, ring-shaped mesh for this object from a procedural texture and pie
 * geometry, then bakes the placement grid's world position and rotation into the mesh vertices.
 * Start finds the grid before building, because the bake step reads it, and ShowBorder later only
 * toggles the renderer.
 */
using UnityEngine;

public class BorderCylinder : MonoBehaviour 
{
		private Mesh m_degreeMesh;
		private Texture2D m_degreeTexture;
		public GameObject m_gridCube;
		private Vector3 m_safePos;
		bool m_legalPos = false;
		private Transform m_placementGrid;
	
		void CreateRadiantGeometry ()
		{
				int width = 256;
				int height = 256;
				m_degreeTexture = ProceduralTexGen.Initialize (width, height);
				ProceduralTexGen.Fill (m_degreeTexture, new Color (1, 1, 1, 1));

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
				ProceduralGeoGen.CreatePieGeometry (m_degreeMesh, new Vector3 (0, 0.01f, 0), 100, 1f, 1.1f, 2 * Mathf.PI, 0, transform.up);

				ProceduralGeoGen.Finalize (gameObject, m_degreeMesh, false);

			// CombineMeshes applies a TRS matrix built from the grid's pose, so the grid's offset
			// and rotation end up in the vertex data, and a fresh Mesh on the MeshFilter receives
			// the result.
			var mf = GetComponent<MeshFilter>();
			var combine = new CombineInstance[1];
			combine[0].mesh = mf.sharedMesh;
			var m = Matrix4x4.TRS(m_placementGrid.transform.position, m_placementGrid.transform.rotation, Vector3.one);
			combine[0].transform = m;
		GetComponent<MeshFilter>().mesh = new Mesh();
			GetComponent<MeshFilter>().mesh.CombineMeshes (combine);

		}

		void Start ()

		{
	
				// This lookup must happen before CreateRadiantGeometry, which dereferences
				// m_placementGrid.
				m_gridCube = GameObject.FindGameObjectWithTag (Tags.GRID_CUBE);
				m_placementGrid = m_gridCube.transform.Find("PlacementGrid");
		CreateRadiantGeometry ();
		}
			
		public void ShowBorder (bool state)
		{
				GetComponent<MeshRenderer>().enabled = state;

		}
}
