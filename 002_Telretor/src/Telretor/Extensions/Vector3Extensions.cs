/*
 * Copies a Vector3 into a new TelretorData.Position with no conversion. For example, (1, 2, 3)
 * becomes X=1, Y=2, Z=3.
 */
using UnityEngine;
using TelretorData;

namespace Telretor.Extensions
{
    public static class Vector3Extensions
    {
        public static TelretorData.Position GetAsPosition(this Vector3 vector3)
        {
            return new TelretorData.Position
                {
                    X = vector3.x,
                    Y = vector3.y,
                    Z = vector3.z
                };
        }
    }
}
