/*
 * Renders one image from a given position and rotation with a temporary camera into an oversized
 * render texture. It copies a centered width-by-height region into a new texture, halves that
 * texture bilinearly and returns it. The previously active render texture is restored, and the
 * temporary camera and render texture are destroyed before returning.
 */
using UnityEngine;

public static class SnapshotCamera {

    public static Texture2D TakeSnapshot(Vector3 position, Quaternion rotation, float pHeight, float width, float height, int mask, Material skyBoxMat) {
        RenderTexture currentRT = RenderTexture.active;
        // pHeight sets what fraction of the render the crop covers. With width 300, height 200 and
        // pHeight 0.5, renderHeight is 400 and the render texture is 600 by 400, keeping the
        // crop's aspect ratio.
        float renderHeight = (height / pHeight);
        RenderTexture renderTexture = new RenderTexture((int)((width / height) * renderHeight), (int)renderHeight, 16, RenderTextureFormat.ARGB32);
        renderTexture.Create();

        GameObject go = new GameObject("ScreenShotCamera");
        go.AddComponent<Camera>();
        Camera shootCamera = go.GetComponent<Camera>();
        if (skyBoxMat != null) {
            Skybox skybox = go.AddComponent<Skybox>();
            skybox.material = skyBoxMat;
        }

        go.transform.position = position;
        go.transform.rotation = rotation;

        shootCamera.depth = -1;
        shootCamera.nearClipPlane = 0.3f;
        shootCamera.farClipPlane = 6000.0f;
        if (skyBoxMat != null) {
            shootCamera.clearFlags = CameraClearFlags.Skybox;
        } else {
            shootCamera.clearFlags = CameraClearFlags.Color;
        }
        shootCamera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        shootCamera.cullingMask = mask;
        
        shootCamera.targetTexture = renderTexture;
        shootCamera.Render();
        RenderTexture.active = renderTexture;

        Texture2D image = new Texture2D((int)width, (int)height, TextureFormat.ARGB32, true);
        // Centers the crop in the render; in the example above it starts at 150, 100.
        image.ReadPixels(new Rect(((width / height) * renderHeight) / 2 - width / 2, renderHeight / 2 - height / 2, width, height), 0, 0);
        TextureScale.Bilinear(image, image.width / 2, image.height / 2);
        image.Apply();

        Object.Destroy(go);
        RenderTexture.active = currentRT;
        renderTexture.Release();
        Object.Destroy(renderTexture);
        return image;
    }
}
