// Stand-in for the MVE host (Jaldefen.Mve.Visualization): only what the modules and the example call.

#region Using directives

using System;
using System.Collections.Generic;

using Jaldefen.Mve.Numerics;

#endregion

namespace Jaldefen.Mve.Visualization
{
	public class UniformDataArray
	{
		private Array items;

		public UniformDataArray(Array items)
		{
			this.items = items;
		}

		public int Count
		{
			get { return this.items.Length; }
		}

		public object this[int index]
		{
			get { return this.items.GetValue(index); }
		}

		public Type ElemType
		{
			get { return this.items.GetType().GetElementType(); }
		}
	}

	public class Triangle
	{
		private int v1, v2, v3;

		public Triangle(int v1, int v2, int v3)
		{
			this.v1 = v1;
			this.v2 = v2;
			this.v3 = v3;
		}

		public int V1
		{
			get { return this.v1; }
		}

		public int V2
		{
			get { return this.v2; }
		}

		public int V3
		{
			get { return this.v3; }
		}
	}

	public class BoundingBox
	{
		private double[] min, max;

		public BoundingBox(UniformDataArray points)
		{
			int dimension = ((PointND)points[0]).Dimension;
			this.min = new double[dimension];
			this.max = new double[dimension];
			for (int d = 0; d < dimension; d++)
			{
				this.min[d] = double.MaxValue;
				this.max[d] = double.MinValue;
			}
			for (int i = 0; i < points.Count; i++)
			{
				PointND p = (PointND)points[i];
				for (int d = 0; d < dimension; d++)
				{
					this.min[d] = Math.Min(this.min[d], p[d]);
					this.max[d] = Math.Max(this.max[d], p[d]);
				}
			}
		}

		public PointND MinPoint
		{
			get { return new PointND(this.min); }
		}

		public PointND MaxPoint
		{
			get { return new PointND(this.max); }
		}

		public PointND MidPoint
		{
			get
			{
				double[] mid = new double[this.min.Length];
				for (int d = 0; d < mid.Length; d++)
					mid[d] = (this.min[d] + this.max[d]) / 2;
				return new PointND(mid);
			}
		}
	}

	public class TriangleMesh
	{
		private UniformDataArray points;
		private List<UniformDataArray> cells = new List<UniformDataArray>();
		private Dictionary<string, UniformDataArray> pointAttrs = new Dictionary<string, UniformDataArray>();
		private BoundingBox boundingBox;

		public TriangleMesh(UniformDataArray points, UniformDataArray triangles)
		{
			this.points = points;
			this.cells.Add(triangles);
			this.boundingBox = new BoundingBox(points);
		}

		public UniformDataArray Points
		{
			get { return this.points; }
		}

		public BoundingBox BoundingBox
		{
			get { return this.boundingBox; }
		}

		// the cell arrays whose cells are of the given type
		public UniformDataArray[] GetCells(Type cellType)
		{
			return this.cells.FindAll(c => c.ElemType == cellType).ToArray();
		}

		public void AddPointAttrs(string id, UniformDataArray attrs)
		{
			this.pointAttrs.Add(id, attrs);
		}

		public ICollection<string> GetPointAttrsIds()
		{
			return this.pointAttrs.Keys;
		}

		public UniformDataArray GetPointAttrs(string id)
		{
			return this.pointAttrs[id];
		}
	}
}
