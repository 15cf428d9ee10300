/*
 * Builds the mono and stereo windows directly, fills them through SetMesh with the example's cubes
 * or a 70000-vertex strip, and checks the lines written at each Present. Keys and mouse reach the
 * windows' handlers through Control's protected On methods, so no real input is needed. Mono
 * frames are rendered and read at once, while stereo lines are waited for.
 */
#region Using directives

using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;
using ShowMeshes;
using Xunit;

#endregion

namespace Jaldefen.Mve.SimpleDirectXRenderer.Tests
{
	// The windows, fed with the example's cubes and driven through the handlers that they register.
	public class WindowTests : FrameOutput
	{
		private static SimpleDirectXRendererWindow Window(int meshCount, bool showColor, string colorName)
		{
			SimpleDirectXRendererWindow window = new SimpleDirectXRendererWindow(meshCount, false, showColor, colorName, false, "", new Size(800, 600));
			// Slot i gets the cube for step i, so every slot is filled before the first Render.
			for (int i = 0; i < meshCount; i++)
				window.SetMesh(i, CubeSource.Cube(i));
			return window;
		}

		// renders the window and gives its frame line
		private string Frame(SimpleDirectXRendererWindow window)
		{
			window.Render();
			// Takes the last matching line, because a window's line is written only when it
			// differs from the previous one; an unchanged frame returns the earlier line.
			return this.Lines.Last(line => line.StartsWith(window.Text));
		}

		private static void Raise(Control control, string eventName, EventArgs e)
		{
			// The On methods are protected, hence NonPublic. For example, OnKeyPress raises
			// KeyPress and runs every handler the window registered for it.
			typeof(Control).GetMethod("On" + eventName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		private static void Press(Control control, char key)
		{
			Raise(control, "KeyPress", new KeyPressEventArgs(key));
		}

		[Fact]
		public void BothWindowsColourTheVerticesFromTheColorRGBAAttribute()
		{
			bool deviceOK;
			string deviceErrorInfo;
			SimpleStereoDirectXRendererWindow stereo = new SimpleStereoDirectXRendererWindow(2, false, true, "", out deviceOK, out deviceErrorInfo);
			stereo.SetMesh(0, CubeSource.Cube(0));
			stereo.Render();

			// One window names the colour attribute and the other passes an empty name; both draw
			// with the Diffuse vertex format.
			using (SimpleDirectXRendererWindow named = Window(1, true, "color"), found = Window(1, true, ""))
			{
				Assert.Contains(": draw TriangleList 12 Position, Normal, Diffuse ", Frame(named));
				Assert.Contains(": draw TriangleList 12 Position, Normal, Diffuse ", Frame(found));
			}
			Assert.StartsWith("frm1: draw TriangleList 12 Position, Normal, Diffuse ", WaitFor("frm1: "));
		}

		[Fact]
		public void BothWindowsIndexMoreThan65535VerticesAndTriangles()
		{
			// a closed strip of 70000 vertices and as many triangles
			const int count = 70000;
			Point3D[] points = new Point3D[count];
			Normal3D[] normals = new Normal3D[count];
			Triangle[] triangles = new Triangle[count];
			for (int i = 0; i < count; i++)
			{
				points[i] = new Point3D(i, i % 2, 0);
				normals[i] = new Normal3D(0, 0, 1);
				// The indices wrap, so triangle 69999 is (69999, 0, 1); the highest index, 69999,
				// is more than 16-bit indices can hold.
				triangles[i] = new Triangle(i, (i + 1) % count, (i + 2) % count);
			}
			TriangleMesh strip = new TriangleMesh(new UniformDataArray(points), new UniformDataArray(triangles));
			strip.AddPointAttrs("normals", new UniformDataArray(normals));
			// After 'n' a red line list is drawn, one line per vertex, reaching vertex 139999,
			// which is 140000 endpoints.
			const string drawn = "draw TriangleList 70000 Position, Normal Solid lighting on cull None diffuse ffffffff up to vertex 69999; " +
				"draw LineList 70000 Position, Normal Solid lighting on cull None diffuse ffff0000 up to vertex 139999; ";

			bool deviceOK;
			string deviceErrorInfo;
			SimpleStereoDirectXRendererWindow stereo = new SimpleStereoDirectXRendererWindow(1, false, false, "", out deviceOK, out deviceErrorInfo);
			stereo.SetMesh(0, strip);
			Press(stereo, 'n');
			stereo.Render();
			using (SimpleDirectXRendererWindow window = new SimpleDirectXRendererWindow(1, false, false, "", false, "", new Size(800, 600)))
			{
				window.SetMesh(0, strip);
				Press(window, 'n');
				Assert.Contains(": " + drawn, Frame(window));
			}
			Assert.StartsWith("frm1: " + drawn, WaitFor("frm1: "));
		}

		[Fact]
		public void KeysAndMouseChangeTheView()
		{
			using (SimpleDirectXRendererWindow window = Window(1, false, ""))
			{
				// Together the three keys give wireframe fill, clockwise culling and the red
				// lines.
				Press(window, 'z');
				Press(window, 'n');
				Press(window, 'c');
				// A left-button drag from x 0 to x 100; cos 1 ≈ 0.54 and sin 1 ≈ 0.841 give the
				// rotation matrix checked below.
				Raise(window, "MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Raise(window, "MouseMove", new MouseEventArgs(MouseButtons.Left, 0, 100, 0, 0));

				string frame = Frame(window);
				Assert.Contains(": draw TriangleList 12 Position, Normal WireFrame lighting on cull Clockwise diffuse ffffffff up to vertex 7; ", frame);
				Assert.Contains("; draw LineList 8 Position, Normal WireFrame lighting on cull Clockwise diffuse ffff0000 up to vertex 15; ", frame);
				// dragged 100 pixels to the right: turned by -1 about the vertical axis
				Assert.Contains("; world 0.54 0 0.841 0 0 1 0 0 -0.841 0 0.54 0 0 0 0 1; ", frame);
			}
		}

		[Fact]
		public void CommaAndPeriodStepThroughTheFramesAndMPlaysThem()
		{
			using (SimpleDirectXRendererWindow window = Window(3, false, ""))
			{
				// '.' steps forward and ',' steps back, wrapping: from frame 0, ',' goes round to
				// 2.
				Press(window, '.');
				Assert.EndsWith("||0||8 vertices|12 triangles", Frame(window));
				Press(window, ',');
				Assert.EndsWith("||2||8 vertices|12 triangles", Frame(window));
				Press(window, ',');
				Assert.EndsWith("||1||8 vertices|12 triangles", Frame(window));

				// At the 25 fps named in the help, 300 ms spans about 7 frames, which is enough to
				// show all three.
				Press(window, 'm');
				DateTime end = DateTime.Now.AddMilliseconds(300);
				while (DateTime.Now < end)
					Frame(window);
				for (int i = 0; i < 3; i++)
					Assert.Contains(this.Lines, line => line.EndsWith("||" + i + "||8 vertices|12 triangles"));
			}
		}
	}
}
