using UnityEngine;

namespace Telretor.Extensions
{
    public static class TransformExtensions
    {
        // Getting a local matrix from a game object
        public static Matrix4x4 localMatrix(this Transform xform)
        {
            Vector3 t = xform.localPosition;
            Quaternion r = xform.localRotation;
            Vector3 s = xform.localScale;
            // TRS scales first, then rotates, then translates, all relative to the parent
            // transform.
            return Matrix4x4.TRS(t, r, s);
        }
    }
}
