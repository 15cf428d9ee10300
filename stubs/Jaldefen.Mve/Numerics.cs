// Stand-in for the MVE host (Jaldefen.Mve.Numerics): only what the modules and the example call.

namespace Jaldefen.Mve.Numerics
{
	public class PointND
	{
		private double[] coordinates;

		public PointND(params double[] coordinates)
		{
			this.coordinates = coordinates;
		}

		internal int Dimension
		{
			get { return this.coordinates.Length; }
		}

		public double this[int index]
		{
			get { return this.coordinates[index]; }
		}

		public static PointND operator -(PointND a, PointND b)
		{
			double[] difference = new double[a.Dimension];
			for (int i = 0; i < difference.Length; i++)
				difference[i] = a[i] - b[i];
			return new PointND(difference);
		}

		public double dotProduct(PointND other)
		{
			double sum = 0;
			for (int i = 0; i < this.Dimension; i++)
				sum += this[i] * other[i];
			return sum;
		}
	}

	public class Point3D : PointND
	{
		public Point3D(double x, double y, double z) : base(x, y, z)
		{
		}

		public double X
		{
			get { return this[0]; }
		}

		public double Y
		{
			get { return this[1]; }
		}

		public double Z
		{
			get { return this[2]; }
		}
	}

	public class Normal3D
	{
		private double nx, ny, nz;

		public Normal3D(double nx, double ny, double nz)
		{
			this.nx = nx;
			this.ny = ny;
			this.nz = nz;
		}

		public double Nx
		{
			get { return this.nx; }
		}

		public double Ny
		{
			get { return this.ny; }
		}

		public double Nz
		{
			get { return this.nz; }
		}
	}

	public class ColorRGBA
	{
		private float r, g, b, a;

		// components from 0 to 1
		public ColorRGBA(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		// packs the colour as the 0xAARRGGBB int that Direct3D colours take
		public int GetInt()
		{
			return (int)(this.a * 255) << 24 | (int)(this.r * 255) << 16 | (int)(this.g * 255) << 8 | (int)(this.b * 255);
		}
	}
}
