/*
 * Copies a Quaternion's x, y, z and w unchanged into a new TelretorData.Rotation. It neither
 * normalizes them nor converts them to Euler angles.
 */
using UnityEngine;
using TelretorData;

namespace Telretor.Extensions{
        public static class QuaternionExtensions{
        public static TelretorData.Rotation GetAsRotation(this Quaternion quat){
            var rotation = new TelretorData.Rotation();
            rotation.X = quat.x;
            rotation.Y = quat.y;
            rotation.Z = quat.z;
            rotation.W = quat.w;
            return rotation;
        }
    }
}
