/*
 * Keeps the object within one gridSize of the position it had at Start by jumping it back whole
 * grid steps along its current right and forward axes. Each frame it measures the signed distance
 * from planes through that start point. Example: gridSize 2 and distance 5.3 gives floor(2.65) =
 * 2, so the object moves back 4 and ends at 1.3.
 */
using UnityEngine;

public class CenterGrid : MonoBehaviour
{

    [SerializeField] private float gridSize;
    private Vector3 originPosition = new Vector3();

    // Use this for initialization
    void Start()
    {
        originPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {

        Vector3 representativePoint = transform.position;

        Plane horizontalPlane = new Plane(transform.right, originPosition);
        float horizontalDistance = horizontalPlane.GetDistanceToPoint(representativePoint);

        Plane verticalPlane = new Plane(transform.forward, originPosition);
        float verticalDistance = verticalPlane.GetDistanceToPoint(representativePoint);

        // The strict > means a distance of exactly gridSize leaves the object in place.
        if (Mathf.Abs(horizontalDistance) > gridSize)
        {
            Vector3 newPos = (transform.right * Mathf.Floor(Mathf.Abs(horizontalDistance)/gridSize) * gridSize) * (-1 * Mathf.Sign(horizontalDistance));
            transform.position = transform.position + newPos;
        }

        if (Mathf.Abs(verticalDistance) > gridSize)
        {
            Vector3 newPos = (transform.forward * Mathf.Floor(Mathf.Abs(verticalDistance)/gridSize) * gridSize) * (-1 * Mathf.Sign(verticalDistance));
            transform.position = transform.position + newPos;
        }   
    }

}
