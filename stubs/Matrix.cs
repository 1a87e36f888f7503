// Stand-in for Managed DirectX: a 4x4 matrix in Direct3D's conventions (row vectors multiplied on
// the left, left-handed coordinates).
using System;

namespace Microsoft.DirectX
{
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		internal static Matrix Identity
		{
			get
			{
				Matrix result = new Matrix();
				result.M11 = 1;
				result.M22 = 1;
				result.M33 = 1;
				result.M44 = 1;
				return result;
			}
		}

		/// <summary>
		/// View matrix for a camera at eye looking at target. Rows 1 to 3 hold the camera's right,
		/// up and forward axes as columns; row 4 moves the eye to the origin.
		/// </summary>
		public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
		{
			Vector3 forward = target - eye;
			forward.Normalize();
			Vector3 right = Vector3.Cross(up, forward);
			right.Normalize();
			Vector3 camera_up = Vector3.Cross(forward, right);

			Matrix result = new Matrix();
			result.M11 = right.X;
			result.M21 = right.Y;
			result.M31 = right.Z;
			result.M41 = -Vector3.Dot(right, eye);
			result.M12 = camera_up.X;
			result.M22 = camera_up.Y;
			result.M32 = camera_up.Z;
			result.M42 = -Vector3.Dot(camera_up, eye);
			result.M13 = forward.X;
			result.M23 = forward.Y;
			result.M33 = forward.Z;
			result.M43 = -Vector3.Dot(forward, eye);
			result.M44 = 1;
			return result;
		}

		/// <summary>
		/// Perspective projection with a vertical field of view; depth maps z_near..z_far to 0..1
		/// and w takes the view-space z.
		/// </summary>
		public static Matrix PerspectiveFovLH(float field_of_view_y, float aspect_ratio, float z_near, float z_far)
		{
			float y_scale = (float)(1.0 / Math.Tan(field_of_view_y * 0.5));
			float x_scale = y_scale / aspect_ratio;

			Matrix result = new Matrix();
			result.M11 = x_scale;
			result.M22 = y_scale;
			result.M33 = z_far / (z_far - z_near);
			result.M34 = 1;
			result.M43 = -z_near * z_far / (z_far - z_near);
			return result;
		}

		/// <summary>
		/// Rotation matrix of a unit quaternion, for row vectors.
		/// </summary>
		public static Matrix RotationQuaternion(Quaternion q)
		{
			Matrix result = new Matrix();
			result.M11 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
			result.M12 = 2 * (q.X * q.Y + q.Z * q.W);
			result.M13 = 2 * (q.X * q.Z - q.Y * q.W);
			result.M21 = 2 * (q.X * q.Y - q.Z * q.W);
			result.M22 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
			result.M23 = 2 * (q.Y * q.Z + q.X * q.W);
			result.M31 = 2 * (q.X * q.Z + q.Y * q.W);
			result.M32 = 2 * (q.Y * q.Z - q.X * q.W);
			result.M33 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
			result.M44 = 1;
			return result;
		}

		/// <summary>
		/// Inverse by Gauss-Jordan elimination with partial pivoting. Throws
		/// InvalidOperationException for a singular matrix.
		/// </summary>
		public static Matrix Invert(Matrix source)
		{
			double[,] a = source.ToArray();
			double[,] inverse = Identity.ToArray();

			for(int column = 0; column < 4; column++)
			{
				int pivot = column;
				for(int row = column + 1; row < 4; row++)
				{
					if(Math.Abs(a[row, column]) > Math.Abs(a[pivot, column]))
					{
						pivot = row;
					}
				}
				if(a[pivot, column] == 0)
				{
					throw new InvalidOperationException("The matrix is singular and has no inverse.");
				}
				SwapRows(a, pivot, column);
				SwapRows(inverse, pivot, column);

				double scale = 1.0 / a[column, column];
				for(int k = 0; k < 4; k++)
				{
					a[column, k] *= scale;
					inverse[column, k] *= scale;
				}
				for(int row = 0; row < 4; row++)
				{
					if(row == column)
					{
						continue;
					}
					double factor = a[row, column];
					for(int k = 0; k < 4; k++)
					{
						a[row, k] -= factor * a[column, k];
						inverse[row, k] -= factor * inverse[column, k];
					}
				}
			}
			return FromArray(inverse);
		}

		private static void SwapRows(double[,] a, int first, int second)
		{
			for(int k = 0; k < 4; k++)
			{
				double temp = a[first, k];
				a[first, k] = a[second, k];
				a[second, k] = temp;
			}
		}

		private double[,] ToArray()
		{
			return new double[,]
			{
				{ M11, M12, M13, M14 },
				{ M21, M22, M23, M24 },
				{ M31, M32, M33, M34 },
				{ M41, M42, M43, M44 }
			};
		}

		private static Matrix FromArray(double[,] a)
		{
			Matrix result = new Matrix();
			result.M11 = (float)a[0, 0]; result.M12 = (float)a[0, 1]; result.M13 = (float)a[0, 2]; result.M14 = (float)a[0, 3];
			result.M21 = (float)a[1, 0]; result.M22 = (float)a[1, 1]; result.M23 = (float)a[1, 2]; result.M24 = (float)a[1, 3];
			result.M31 = (float)a[2, 0]; result.M32 = (float)a[2, 1]; result.M33 = (float)a[2, 2]; result.M34 = (float)a[2, 3];
			result.M41 = (float)a[3, 0]; result.M42 = (float)a[3, 1]; result.M43 = (float)a[3, 2]; result.M44 = (float)a[3, 3];
			return result;
		}
	}
}
