// Stand-in for Managed DirectX 1.1's math types (Microsoft.DirectX): real math in D3DX's conventions
// (row vectors, v * M), holding only the members the game and engine call.
using System;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float valueX, float valueY)
        {
            X = valueX;
            Y = valueY;
        }

        public static Vector2 Empty { get { return new Vector2(); } }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public static Vector2 TransformCoordinate(Vector2 source, Matrix sourceMatrix)
        {
            Matrix m = sourceMatrix;
            float x = source.X * m.M11 + source.Y * m.M21 + m.M41;
            float y = source.X * m.M12 + source.Y * m.M22 + m.M42;
            float w = source.X * m.M14 + source.Y * m.M24 + m.M44;
            return new Vector2(x / w, y / w);
        }

        public static Vector2 operator +(Vector2 left, Vector2 right) { return new Vector2(left.X + right.X, left.Y + right.Y); }
        public static Vector2 operator -(Vector2 left, Vector2 right) { return new Vector2(left.X - right.X, left.Y - right.Y); }
        public static Vector2 operator -(Vector2 vec) { return new Vector2(-vec.X, -vec.Y); }
        public static Vector2 operator *(Vector2 left, float right) { return new Vector2(left.X * right, left.Y * right); }
        public static Vector2 operator *(float left, Vector2 right) { return right * left; }
        public static Vector2 operator /(Vector2 left, float right) { return new Vector2(left.X / right, left.Y / right); }
        public static bool operator ==(Vector2 left, Vector2 right) { return left.X == right.X && left.Y == right.Y; }
        public static bool operator !=(Vector2 left, Vector2 right) { return !(left == right); }
        public override bool Equals(object compare) { return compare is Vector2 && (Vector2)compare == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 31); }
        public override string ToString() { return string.Format("X: {0} Y: {1}", X, Y); }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float valueX, float valueY, float valueZ)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) { return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z); }
        public static Vector3 operator -(Vector3 left, Vector3 right) { return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z); }
        public static Vector3 operator *(float left, Vector3 right) { return new Vector3(left * right.X, left * right.Y, left * right.Z); }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = m.M22 = m.M33 = m.M44 = 1;
                return m;
            }
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            float[,] a = left.ToArray(), b = right.ToArray(), r = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += a[i, k] * b[k, j];
            return FromArray(r);
        }

        /// <summary>
        /// As D3DXMatrixTransformation2D: M = Tsc^-1 * Rsc^-1 * S * Rsc * Tsc * Trc^-1 * R * Trc * T,
        /// angles in radians, rotation counter-clockwise for positive angles.
        /// </summary>
        public static Matrix Transformation2D(Vector2 scalingCenter, float scalingRotation, Vector2 scaling,
            Vector2 rotationCenter, float rotation, Vector2 translation)
        {
            return Translation(-scalingCenter.X, -scalingCenter.Y) * RotationZ(-scalingRotation)
                * Scaling(scaling.X, scaling.Y) * RotationZ(scalingRotation) * Translation(scalingCenter.X, scalingCenter.Y)
                * Translation(-rotationCenter.X, -rotationCenter.Y) * RotationZ(rotation)
                * Translation(rotationCenter.X + translation.X, rotationCenter.Y + translation.Y);
        }

        private static Matrix Translation(float x, float y)
        {
            Matrix m = Identity;
            m.M41 = x;
            m.M42 = y;
            return m;
        }

        private static Matrix Scaling(float x, float y)
        {
            Matrix m = Identity;
            m.M11 = x;
            m.M22 = y;
            return m;
        }

        private static Matrix RotationZ(float angle)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            m.M11 = c; m.M12 = s;
            m.M21 = -s; m.M22 = c;
            return m;
        }

        private float[,] ToArray()
        {
            return new float[,] { { M11, M12, M13, M14 }, { M21, M22, M23, M24 }, { M31, M32, M33, M34 }, { M41, M42, M43, M44 } };
        }

        private static Matrix FromArray(float[,] a)
        {
            Matrix m;
            m.M11 = a[0, 0]; m.M12 = a[0, 1]; m.M13 = a[0, 2]; m.M14 = a[0, 3];
            m.M21 = a[1, 0]; m.M22 = a[1, 1]; m.M23 = a[1, 2]; m.M24 = a[1, 3];
            m.M31 = a[2, 0]; m.M32 = a[2, 1]; m.M33 = a[2, 2]; m.M34 = a[2, 3];
            m.M41 = a[3, 0]; m.M42 = a[3, 1]; m.M43 = a[3, 2]; m.M44 = a[3, 3];
            return m;
        }
    }
}
