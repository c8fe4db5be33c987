/*
 * Shared camera tuning values, held as public static fields that are not readonly, so any script
 * can change them while running.
 */
using UnityEngine;

public class CameraConstants
{
    public static Vector3 origin = new Vector3(0f, 2.3f, 0f);
    public static float cameraEmptyMaxZ = -2f;
    public static float zoomPadding = 1f;
    public static float minZoom = 3f;
    public static float maxZoom = 9.5f;
    public static float vZoomFactor = 2.1f;
    public static float hZoomFactor = 1.8f;
    public static float pinchSpeed = 600f;
}
