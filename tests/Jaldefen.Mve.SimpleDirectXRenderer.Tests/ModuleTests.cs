/*
 * Runs the mono and stereo renderer modules against the example's CubeSource and checks the
 * progress and frame lines written to standard output. Each test links the two modules both ways,
 * executes only the renderer and then waits for the frame lines. A source subclass swaps the mesh
 * after step 0 to test SameConnectivity and the missing-colour error.
 */
#region Using directives

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using ShowMeshes;
using Xunit;

using Module = Jaldefen.Mve.Core.Module;

#endregion

namespace Jaldefen.Mve.SimpleDirectXRenderer.Tests
{
	// The modules run as the example joins them to its CubeSource.
	public class ModuleTests : FrameOutput
	{
		/// <summary>
		/// Mono frame lines start with the window Text and a colon; stereo lines start with frm1 or
		/// frm2 instead.
		/// </summary>
		private const string Mono = "Simple DirectX Renderer for MVE2: ";

		private static void Run(Module renderer, Module source)
		{
			// Both links are made before Execute, and an exception thrown while a frame is handled
			// reaches the caller of Run.
			renderer.Connect("MeshIndex", source, "MeshIndex");
			source.Connect("TriangleMesh", renderer, "TriangleMesh");
			renderer.Execute();
		}

		// The example's cube, with its first triangle only from the second frame on.
		private class OneTriangleAfterFirstFrame : CubeSource
		{
			public override void Execute()
			{
				// Step 0 yields the full cube; later steps keep its points but only its first
				// triangle and copy only the normals, so those frames have no ColorRGBA attribute.
				int step = ((MveInt)base.GetInput("MeshIndex")).Value;
				TriangleMesh cube = Cube(step), mesh = cube;
				if (step > 0)
				{
					mesh = new TriangleMesh(cube.Points, new UniformDataArray(new[] { (Triangle)cube.GetCells(typeof(Triangle))[0][0] }));
					mesh.AddPointAttrs("normals", cube.GetPointAttrs("normals"));
				}
				base.SetOutput("TriangleMesh", mesh, false);
			}
		}

		[Fact]
		public void ShowsEveryFrameInAWindowOfTheSetSizeFittedToTheLastMesh()
		{
			Run(new SimpleDirectXRenderer { MeshCount = 2, ShowHelp = true, Size = new Size(640, 480) }, new CubeSource());

			string frame = WaitFor(Mono);
			// With two meshes, 0 of 2 and 1 of 2 give 0% and 50%.
			Assert.Contains("SimpleDirectXRenderer: 0%", this.Lines);
			Assert.Contains("SimpleDirectXRenderer: 50%", this.Lines);
			// 12 cube triangles read indices up to 7, the eighth vertex; the view's last row is a
			// translation of 5 along z.
			Assert.StartsWith(Mono + "draw TriangleList 12 Position, Normal Solid lighting on cull None diffuse ffffffff up to vertex 7; view 1 0 0 0 0 1 0 0 0 0 1 0 0 0 5 1; world ", frame);
			// Each newline of the help text shows as '|', so the help is followed by the shown
			// mesh index 1 and the counts.
			Assert.EndsWith("'m' - play 25fps||1||8 vertices|12 triangles", frame);

			Form window = Application.OpenForms[0];
			Assert.Equal(new Size(640, 480), window.Size);
			// the last cube, turned by an eighth of a half turn, is 2 high and 2 (cos + sin) wide
			float width = (float)(2 * (Math.Cos(Math.PI / 8) + Math.Sin(Math.PI / 8)));
			// For example, at a 4:3 client area this is max(0.5, 1.333 / 2.613), about 0.51.
			float scale = Math.Max(1f / 2, (float)window.ClientSize.Width / window.ClientSize.Height / width);
			Assert.Contains("; world " + scale.ToString("0.###") + " 0 0 0 0 " + scale.ToString("0.###") + " ", frame);
		}

		[Fact]
		public void StereoPresentsEachEyeInItsOwnWindowWithItsOffset()
		{
			Run(new SimpleStereoDirectXRenderer { MeshCount = 2 }, new CubeSource());

			// The eyes differ only in the view's x translation: +0.04 for frm1 and -0.04 for frm2.
			Assert.Contains("; view 1 0 0 0 0 1 0 0 0 0 1 0 0.04 0 5 1; ", WaitFor("frm1: draw TriangleList 12 Position, Normal "));
			Assert.Contains("; view 1 0 0 0 0 1 0 0 0 0 1 0 -0.04 0 5 1; ", WaitFor("frm2: draw TriangleList 12 Position, Normal "));
		}

		[Fact]
		public void DrawsALineForEachVertexFromThePointNDAttribute()
		{
			Run(new SimpleDirectXRenderer { ShowVectorAttribute = true }, new CubeSource());

			string frame = WaitFor(Mono);
			// Eight green lines, one per cube vertex, use vertices up to 15, which is two
			// endpoints each.
			Assert.Contains("; draw LineList 8 Position, Normal Solid lighting on cull None diffuse ff00ff00 up to vertex 15; ", frame);
			Assert.EndsWith("; text ", frame); // no help unless ShowHelp is set
		}

		[Fact]
		public void SameConnectivityDrawsEveryFrameWithTheFirstMeshsTriangles()
		{
			Run(new SimpleDirectXRenderer { MeshCount = 2, SameConnectivity = true }, new OneTriangleAfterFirstFrame());

			// The last source mesh has one triangle, so 12 here means the first mesh's triangles
			// were kept.
			Assert.StartsWith(Mono + "draw TriangleList 12 ", WaitFor(Mono));
		}

		[Fact]
		public void BothModulesThrowFromExecuteWhenAFrameHasNoColorRGBAAttribute()
		{
			Module[] renderers = { new SimpleDirectXRenderer { MeshCount = 2, ShowColorAttribute = true }, new SimpleStereoDirectXRenderer { MeshCount = 2, ShowColorAttribute = true } };

			foreach (Module renderer in renderers)
				Assert.Equal("ColorRGBA attribute not found.", Assert.Throws<MveException>(() => Run(renderer, new OneTriangleAfterFirstFrame())).Message);
			// the windows made on the ended window threads can be closed on no other thread
			foreach (Form window in Application.OpenForms.Cast<Form>().ToArray())
				window.Dispose();
		}

		[Fact]
		public void RefusesAMeshCountBelowOneAndNullAttributeNames()
		{
			SimpleDirectXRenderer mono = new SimpleDirectXRenderer();
			SimpleStereoDirectXRenderer stereo = new SimpleStereoDirectXRenderer();

			// The checks sit in the setters, so the assignment alone throws.
			Assert.Throws<MveException>(() => mono.MeshCount = 0);
			Assert.Throws<MveException>(() => stereo.MeshCount = 0);
			Assert.Throws<MveException>(() => mono.ColorAttributeName = null);
			Assert.Throws<MveException>(() => stereo.ColorAttributeName = null);
			Assert.Throws<MveException>(() => mono.VectorAttributeName = null);
		}
	}
}
