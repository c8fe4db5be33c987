// Stand-in for UnityEngine.Quaternion (Unity engine, absent here).
using System;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 0.000001F;
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0F, 0F, 0F, 1F); } }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x = rotation.x * 2F, y = rotation.y * 2F, z = rotation.z * 2F;
            float xx = rotation.x * x, yy = rotation.y * y, zz = rotation.z * z;
            float xy = rotation.x * y, xz = rotation.x * z, yz = rotation.y * z;
            float wx = rotation.w * x, wy = rotation.w * y, wz = rotation.w * z;
            Vector3 res;
            res.x = (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
            res.y = (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z;
            res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z;
            return res;
        }

        static bool IsEqualUsingDot(float dot) { return dot > 1.0f - kEpsilon; }
        public static bool operator ==(Quaternion lhs, Quaternion rhs) { return IsEqualUsingDot(Dot(lhs, rhs)); }
        public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        /// <summary>
        /// Unlike Unity, whose Angle returns 0 when the clamped dot passes IsEqualUsingDot (within
        /// kEpsilon of 1), this stub always takes the arccosine. Rotations that == counts as equal
        /// can therefore give a small nonzero angle, and RotateTowards then slerps instead of
        /// returning to at once.
        /// </summary>
        public static float Angle(Quaternion a, Quaternion b)
        {
            return Mathf.Acos(Mathf.Min(Mathf.Abs(Dot(a, b)), 1.0F)) * 2.0F * Mathf.Rad2Deg;
        }

        public static Quaternion Inverse(Quaternion rotation) { return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w); }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon) return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag <= 0.000001F) return identity;
            float halfAngle = angle * Mathf.Deg2Rad * 0.5F;
            float s = (float)Math.Sin(halfAngle) / mag;
            return new Quaternion(s * axis.x, s * axis.y, s * axis.z, (float)Math.Cos(halfAngle));
        }

        public void ToAngleAxis(out float angle, out Vector3 axis)
        {
            float mag = (float)Math.Sqrt(Dot(this, this));
            Quaternion q = mag < Vector3.kEpsilon ? identity : new Quaternion(x / mag, y / mag, z / mag, w / mag);
            float qw = Mathf.Clamp(q.w, -1F, 1F);
            angle = 2.0F * (float)Math.Acos(qw);
            if (Math.Abs(angle) <= 0.000001F)
                axis = Vector3.right;
            else
            {
                float div = 1.0F / (float)Math.Sqrt(1.0F - qw * qw);
                axis = new Vector3(q.x * div, q.y * div, q.z * div);
            }
            angle *= Mathf.Rad2Deg;
        }

        // Unity applies Z, then X, then Y: q = qY * qX * qZ.
        public static Quaternion Euler(float x, float y, float z)
        {
            float rx = x * Mathf.Deg2Rad, ry = y * Mathf.Deg2Rad, rz = z * Mathf.Deg2Rad;
            Quaternion qX = new Quaternion((float)Math.Sin(rx / 2.0F), 0F, 0F, (float)Math.Cos(rx / 2.0F));
            Quaternion qY = new Quaternion(0F, (float)Math.Sin(ry / 2.0F), 0F, (float)Math.Cos(ry / 2.0F));
            Quaternion qZ = new Quaternion(0F, 0F, (float)Math.Sin(rz / 2.0F), (float)Math.Cos(rz / 2.0F));
            return (qY * qX) * qZ;
        }
        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        // As Unity's native QuaternionToEuler (Y-X-Z decomposition of the rotation matrix; at gimbal lock z = 0),
        // then Unity's C# Internal_MakePositive.
        public Vector3 eulerAngles
        {
            get
            {
                float x2 = x * 2.0F, y2 = y * 2.0F, z2 = z * 2.0F;
                float xx = x * x2, yy = y * y2, zz = z * z2;
                float xy = x * y2, xz = x * z2, yz = y * z2;
                float wx = w * x2, wy = w * y2, wz = w * z2;
                float m00 = 1.0F - (yy + zz), m01 = xy - wz, m02 = xz + wy;
                float m10 = xy + wz, m11 = 1.0F - (xx + zz), m12 = yz - wx;
                float m22 = 1.0F - (xx + yy);
                Vector3 v;
                if (m12 < 0.99999F)
                {
                    if (m12 > -0.99999F)
                    {
                        v.x = (float)Math.Asin(-m12);
                        v.y = (float)Math.Atan2(m02, m22);
                        v.z = (float)Math.Atan2(m10, m11);
                    }
                    else
                    {
                        v.x = Mathf.PI * 0.5F;
                        v.y = (float)Math.Atan2(m01, m00);
                        v.z = 0.0F;
                    }
                }
                else
                {
                    v.x = -Mathf.PI * 0.5F;
                    v.y = (float)Math.Atan2(-m01, m00);
                    v.z = 0.0F;
                }
                v = MakePositive(v, -0.0001F, Mathf.PI * 2.0F);
                return MakePositive(v * Mathf.Rad2Deg, -0.0001F * Mathf.Rad2Deg, 360.0F);
            }
            set { this = Euler(value); }
        }
        static Vector3 MakePositive(Vector3 euler, float negativeFlip, float fullTurn)
        {
            float positiveFlip = fullTurn + negativeFlip;
            if (euler.x < negativeFlip) euler.x += fullTurn; else if (euler.x > positiveFlip) euler.x -= fullTurn;
            if (euler.y < negativeFlip) euler.y += fullTurn; else if (euler.y > positiveFlip) euler.y -= fullTurn;
            if (euler.z < negativeFlip) euler.z += fullTurn; else if (euler.z > positiveFlip) euler.z -= fullTurn;
            return euler;
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }
        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            if (dot < 0.0F) { dot = -dot; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            if (dot < 0.95F)
            {
                float angle = (float)Math.Acos(dot);
                float sinadiv = 1.0F / (float)Math.Sin(angle);
                float sinat = (float)Math.Sin(angle * t);
                float sinaomt = (float)Math.Sin(angle * (1.0F - t));
                return new Quaternion((a.x * sinaomt + b.x * sinat) * sinadiv, (a.y * sinaomt + b.y * sinat) * sinadiv,
                    (a.z * sinaomt + b.z * sinat) * sinadiv, (a.w * sinaomt + b.w * sinat) * sinadiv);
            }
            return LerpUnclamped(a, b, t);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }
        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            Quaternion r;
            if (Dot(a, b) < 0.0F)
                r = new Quaternion(a.x + t * (-b.x - a.x), a.y + t * (-b.y - a.y), a.z + t * (-b.z - a.z), a.w + t * (-b.w - a.w));
            else
                r = new Quaternion(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), a.z + t * (b.z - a.z), a.w + t * (b.w - a.w));
            return Normalize(r);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0.0f) return to;
            return SlerpUnclamped(from, to, Mathf.Min(1.0f, maxDegreesDelta / angle));
        }

        public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float mag = forward.magnitude;
            if (mag > Vector3.kEpsilon)
            {
                Vector3 z = forward / mag;
                Vector3 xAxis = Vector3.Cross(upwards, z);
                float xMag = xAxis.magnitude;
                if (xMag > Vector3.kEpsilon)
                {
                    xAxis /= xMag;
                    Vector3 yAxis = Vector3.Cross(z, xAxis);
                    if (Math.Abs(yAxis.sqrMagnitude - 1F) <= 0.000001F)
                        return FromBasis(xAxis, yAxis, z);
                }
                return FromToRotation(Vector3.forward, z);
            }
            Debug.Log("Look rotation viewing vector is zero");
            return identity;
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float fromMag = fromDirection.magnitude, toMag = toDirection.magnitude;
            if (fromMag < Vector3.kEpsilon || toMag < Vector3.kEpsilon) return identity;
            Vector3 from = fromDirection / fromMag, to = toDirection / toMag;
            // Moller & Hughes, "Efficiently Building a Matrix to Rotate One Vector to Another", as Unity's.
            const float eps = 0.000001F;
            float[,] m = new float[3, 3];
            Vector3 v = Vector3.Cross(from, to);
            float e = Vector3.Dot(from, to);
            if (e > 1.0F - eps) return identity;
            if (e < -1.0F + eps)
            {
                Vector3 left = new Vector3(0F, from.z, -from.y);
                if (Vector3.Dot(left, left) < eps) left = new Vector3(-from.z, 0F, from.x);
                left /= (float)Math.Sqrt(Vector3.Dot(left, left));
                Vector3 up = Vector3.Cross(left, from);
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        m[i, j] = -from[i] * from[j] + up[i] * up[j] - left[i] * left[j];
            }
            else
            {
                float h = (1.0F - e) / Vector3.Dot(v, v);
                float hvx = h * v.x, hvz = h * v.z, hvxy = hvx * v.y, hvxz = hvx * v.z, hvyz = hvz * v.y;
                m[0, 0] = e + hvx * v.x; m[0, 1] = hvxy - v.z; m[0, 2] = hvxz + v.y;
                m[1, 0] = hvxy + v.z; m[1, 1] = e + h * v.y * v.y; m[1, 2] = hvyz - v.x;
                m[2, 0] = hvxz - v.y; m[2, 1] = hvyz + v.x; m[2, 2] = e + hvz * v.z;
            }
            return FromMatrix(m);
        }

        internal static Quaternion FromBasis(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
        {
            float[,] m = new float[3, 3];
            for (int i = 0; i < 3; i++) { m[i, 0] = xAxis[i]; m[i, 1] = yAxis[i]; m[i, 2] = zAxis[i]; }
            return FromMatrix(m);
        }

        // Rotation matrix (rows, columns) to quaternion, as Unity's MatrixToQuaternion.
        internal static Quaternion FromMatrix(float[,] m)
        {
            float[] q = new float[4];
            float trace = m[0, 0] + m[1, 1] + m[2, 2];
            if (trace > 0.0f)
            {
                float root = (float)Math.Sqrt(trace + 1.0f);
                q[3] = 0.5f * root;
                root = 0.5f / root;
                q[0] = (m[2, 1] - m[1, 2]) * root;
                q[1] = (m[0, 2] - m[2, 0]) * root;
                q[2] = (m[1, 0] - m[0, 1]) * root;
            }
            else
            {
                int[] next = { 1, 2, 0 };
                int i = 0;
                if (m[1, 1] > m[0, 0]) i = 1;
                if (m[2, 2] > m[i, i]) i = 2;
                int j = next[i], k = next[j];
                float root = (float)Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1.0f);
                q[i] = 0.5f * root;
                root = 0.5f / root;
                q[3] = (m[k, j] - m[j, k]) * root;
                q[j] = (m[j, i] + m[i, j]) * root;
                q[k] = (m[k, i] + m[i, k]) * root;
            }
            return Normalize(new Quaternion(q[0], q[1], q[2], q[3]));
        }

        public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
        public bool Equals(Quaternion other) { return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
        public override string ToString() { return "(" + UnityFormat.F1(x) + ", " + UnityFormat.F1(y) + ", " + UnityFormat.F1(z) + ", " + UnityFormat.F1(w) + ")"; }
    }
}
