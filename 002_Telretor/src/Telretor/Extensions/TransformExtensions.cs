using UnityEngine;

namespace Telretor.Extensions
{
    public static class TransformExtensions
    {
        // Getting a local matrix from a game object
        public static Matrix4x4 localMatrix(this Transform xform)
        {
            Vector3 s = xform.localPosition;
            Quaternion r = xform.localRotation;
            Vector3 t = xform.localScale;
            return Matrix4x4.TRS(s, r, t);
        }
    }
}
