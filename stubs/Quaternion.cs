// Stand-in for Managed DirectX: a rotation quaternion in Direct3D's conventions.
using System;

namespace Microsoft.DirectX
{
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// The rotation that first turns by roll about Z, then by pitch about X, then by yaw
		/// about Y (the matrix Rz * Rx * Ry for row vectors).
		/// </summary>
		public static Quaternion RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			float cy = (float)Math.Cos(yaw * 0.5);
			float sy = (float)Math.Sin(yaw * 0.5);
			float cp = (float)Math.Cos(pitch * 0.5);
			float sp = (float)Math.Sin(pitch * 0.5);
			float cr = (float)Math.Cos(roll * 0.5);
			float sr = (float)Math.Sin(roll * 0.5);

			// Built as the Hamilton product yaw * pitch * roll, which applies roll first.
			return new Quaternion(
				cy * sp * cr + sy * cp * sr,
				sy * cp * cr - cy * sp * sr,
				cy * cp * sr - sy * sp * cr,
				cy * cp * cr + sy * sp * sr);
		}

		/// <summary>
		/// first * second is the rotation first followed by the rotation second, which is the
		/// Hamilton product second * first.
		/// </summary>
		public static Quaternion operator *(Quaternion first, Quaternion second)
		{
			Quaternion a = second;
			Quaternion b = first;
			return new Quaternion(
				a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
				a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
				a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
				a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
		}
	}
}
