#region Using directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.SimpleDirectXRenderer;
using Jaldefen.Mve.Visualization;

using Module = Jaldefen.Mve.Core.Module;

#endregion

namespace ShowMeshes
{
	// Does the MVE host's part: creates a renderer, sets its properties as a property grid does,
	// connects it to a CubeSource and executes it.
	// Usage: ShowMeshes.exe [stereo] [Property=Value ...]
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Only a first argument of exactly "stereo" picks the stereo renderer; every later
			// argument is read as Property=Value.
			bool stereo = args.Length > 0 && args[0] == "stereo";
			Module renderer = stereo ? (Module)new SimpleStereoDirectXRenderer() : new SimpleDirectXRenderer();

			try
			{
				for (int i = stereo ? 1 : 0; i < args.Length; i++)
				{
					// An argument without '=' gives -1 here and makes Substring throw. An unknown
					// property name gives a null descriptor. Neither is an MveException, so both
					// pass the filter below.
					int equals = args[i].IndexOf('=');
					PropertyDescriptor property = TypeDescriptor.GetProperties(renderer)[args[i].Substring(0, equals)];
					property.SetValue(renderer, property.Converter.ConvertFromInvariantString(args[i].Substring(equals + 1)));
				}
			}
			catch (Exception e) when (e.GetBaseException() is MveException)
			{
				// GetBaseException reaches the innermost exception, so an MveException from a
				// setter or converter is caught even when it is wrapped.
				Console.WriteLine(e.GetBaseException().Message);
				return 1;
			}

			CubeSource source = new CubeSource();
			// Connect runs from an out-port to an in-port: the renderer sends MeshIndex to the
			// cube, and the cube's mesh goes back to the renderer.
			renderer.Connect("MeshIndex", source, "MeshIndex");
			source.Connect("TriangleMesh", renderer, "TriangleMesh");
			try
			{
				renderer.Execute();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}

			Console.WriteLine("Press Enter to exit.");
			Console.ReadLine();
			CloseWindows();
			return 0;
		}

		// Closes the renderer's windows on the threads that made them, as the host does when it stops.
		public static void CloseWindows()
		{
			// ToArray copies the list first, because each Close removes its form from OpenForms.
			// Invoke runs Close on the thread that made the form.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				form.Invoke(new Action(form.Close));
		}
	}

	// Gives, for the MeshIndex it reads, a cube turned about its vertical axis by that many steps,
	// with the point attributes "normals" (Normal3D), "color" (ColorRGBA) and "velocity" (PointND).
	public class CubeSource : Module
	{
		private static readonly int[] corners = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };

		public CubeSource()
		{
			base.AddInPort("MeshIndex", typeof(MveInt), true, false);
			base.AddOutPort("TriangleMesh", typeof(TriangleMesh), false);
		}

		public override void Execute()
		{
			base.SetOutput("TriangleMesh", Cube(((MveInt)base.GetInput("MeshIndex")).Value), false);
		}

		public static TriangleMesh Cube(int step)
		{
			// 16 steps make a full turn; step 4 turns the cube 90 degrees.
			double angle = step * Math.PI / 8;
			Point3D[] points = new Point3D[8];
			Normal3D[] normals = new Normal3D[8];
			ColorRGBA[] colors = new ColorRGBA[8];
			PointND[] velocities = new PointND[8];
			for (int i = 0; i < 8; i++)
			{
				// Bits 0, 1 and 2 of i give -1 or +1 for x, y and z; i = 5 gives (1, -1, 1).
				int x = (i & 1) * 2 - 1, y = (i & 2) - 1, z = (i & 4) / 2 - 1;
				double turnedX = x * Math.Cos(angle) + z * Math.Sin(angle), turnedZ = z * Math.Cos(angle) - x * Math.Sin(angle);
				points[i] = new Point3D(turnedX, y, turnedZ);
				// Each corner lies √3 from the centre and the turn keeps that length, so this is a
				// unit normal.
				normals[i] = new Normal3D(turnedX / Math.Sqrt(3), y / Math.Sqrt(3), turnedZ / Math.Sqrt(3));
				colors[i] = new ColorRGBA((x + 1) / 2, (y + 1) / 2, (z + 1) / 2, 1);
				// (z, 0, -x)/4 is at right angles to the turned corner in the xz plane, with
				// length √2/4.
				velocities[i] = new PointND(turnedZ / 4, 0, -turnedX / 4);
			}

			Triangle[] triangles = new Triangle[12];
			for (int t = 0; t < 12; t++)
				triangles[t] = new Triangle(corners[3 * t], corners[3 * t + 1], corners[3 * t + 2]);

			TriangleMesh mesh = new TriangleMesh(new UniformDataArray(points), new UniformDataArray(triangles));
			mesh.AddPointAttrs("normals", new UniformDataArray(normals));
			mesh.AddPointAttrs("color", new UniformDataArray(colors));
			mesh.AddPointAttrs("velocity", new UniformDataArray(velocities));
			return mesh;
		}
	}
}
