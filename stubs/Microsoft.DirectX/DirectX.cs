// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX): only what the renderer windows call.
// Matrix does the real arithmetic of Direct3D's left-handed, row-vector matrices.

#region Using directives

using System;
using System.Globalization;

#endregion

namespace Microsoft.DirectX
{
	public struct Matrix
	{
		/// <summary>
		/// A default Matrix has a null array here, so multiplying or printing it throws, unlike
		/// Managed DirectX, whose default Matrix is sixteen zero fields.
		/// </summary>
		private float[] m; // row after row

		private Matrix(params float[] m)
		{
			this.m = m;
		}

		public static Matrix Identity
		{
			get { return Scaling(1, 1, 1); }
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			float[] product = new float[16];
			for (int row = 0; row < 4; row++)
				for (int column = 0; column < 4; column++)
					for (int k = 0; k < 4; k++)
						product[4 * row + column] += a.m[4 * row + k] * b.m[4 * k + column];
			return new Matrix(product);
		}

		public static Matrix Translation(float x, float y, float z)
		{
			return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
		}

		public static Matrix Scaling(float x, float y, float z)
		{
			return new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);
		}

		public static Matrix RotationX(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
		}

		public static Matrix RotationY(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2), depth = zfarPlane / (zfarPlane - znearPlane);
			return new Matrix(yScale / aspectRatio, 0, 0, 0, 0, yScale, 0, 0, 0, 0, depth, 1, 0, 0, -znearPlane * depth, 0);
		}

		public override string ToString()
		{
			return string.Join(" ", Array.ConvertAll(this.m, f => f.ToString("0.###", CultureInfo.InvariantCulture)));
		}
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###}", this.X, this.Y, this.Z);
		}
	}

	public class DirectXException : Exception
	{
	}
}
