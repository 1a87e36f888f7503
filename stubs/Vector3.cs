// Stand-in for Managed DirectX: a three-component vector. Transforms treat it as a row vector,
// as Direct3D does.
using System;

namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>
		/// Scales this vector to length 1. A zero vector stays zero.
		/// </summary>
		public void Normalize()
		{
			float length = Length();
			if(length > 0)
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
		}

		/// <summary>
		/// Adds the other vector to this one, in place.
		/// </summary>
		public void Add(Vector3 other)
		{
			X += other.X;
			Y += other.Y;
			Z += other.Z;
		}

		/// <summary>
		/// Replaces this vector by the row vector (X, Y, Z, 1) times the matrix, divided by the
		/// resulting w.
		/// </summary>
		public void TransformCoordinate(Matrix matrix)
		{
			float x = X * matrix.M11 + Y * matrix.M21 + Z * matrix.M31 + matrix.M41;
			float y = X * matrix.M12 + Y * matrix.M22 + Z * matrix.M32 + matrix.M42;
			float z = X * matrix.M13 + Y * matrix.M23 + Z * matrix.M33 + matrix.M43;
			float w = X * matrix.M14 + Y * matrix.M24 + Z * matrix.M34 + matrix.M44;
			X = x / w;
			Y = y / w;
			Z = z / w;
		}

		public static float Dot(Vector3 left, Vector3 right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		public static Vector3 Cross(Vector3 left, Vector3 right)
		{
			return new Vector3(
				left.Y * right.Z - left.Z * right.Y,
				left.Z * right.X - left.X * right.Z,
				left.X * right.Y - left.Y * right.X);
		}

		public static Vector3 operator +(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}

		public static Vector3 operator -(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		}
	}
}
