/*
 * Collects a sequence of triangle meshes from the input port and shows them in a DirectX window
 * that runs on its own background thread. Execute starts that thread and blocks on a shared
 * ManualResetEvent until the thread has read every mesh and set up the window, or has failed. A
 * failure is stored in a shared field and rethrown by Execute. The thread asks for each frame by
 * writing its index to the MeshIndex out port before pulling the input, then renders and pumps
 * messages until the window is closed. The property values are read only when the window thread
 * builds the window.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Threading;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;

#endregion

namespace Jaldefen.Mve.SimpleDirectXRenderer
{
	[PortInfo("TriangleMesh", "Input triangle mesh. When displaying an animation, then the mesh should be the frame indicated by the value at the MeshIndex port.")]
	[PortInfo("MeshIndex", "Index of the requested mesh.")]
	[ModuleInfo("Sample Author", "Simple DirectX based renderer for Triangle meshes.", IconName = "SDXR.ico")]
	public class SimpleDirectXRenderer : Module
	{
		/// <summary>
		/// Passed to the window constructor, which decides how the shared connectivity is used.
		/// </summary>
		private bool sameConnectivity=false;
		[Description("Determines weher the input meshes have the same connectivity or not. If set to true, the only the connectivity information form the first mesh will be used. All remaining meshes must have the same number of vertices. Memory usage is lower when set to true.")]
		public bool SameConnectivity
		{
			get { return sameConnectivity; }
			set { sameConnectivity = value; }
		}
		/// <summary>
		/// Signalled by the window thread and awaited by Execute. It is set both after setup and in
		/// the finally block, so Execute is released whether setup succeeds, fails or is aborted.
		/// </summary>
		private ManualResetEvent windowDisplayed;
		private bool showHelp=false;

		private bool showColorAttribute = false;

		[Description("Determines wether an attribute of ColorRGBA type will be used as color source of the object. Set the colorAttributeName to specify which attribute to be used.")]
		public bool ShowColorAttribute
		{
			get
			{
				return this.showColorAttribute;
			}
			set
			{
				this.showColorAttribute = value;
			}
		}

		private bool showVectorAttribute = false;

		[Description("Determines wether an attribute of PointND type will be displayed. Set the vectorAttributeName to specify which attribute to be used.")]
		public bool ShowVectorAttribute
		{
			get
			{
				return this.showVectorAttribute;
			}
			set
			{
				this.showVectorAttribute = value;
			}
		}

		private string colorAttributeName = "";

		[Description("Name of the attribute to be rendered as object color. Must be a point attribute identifier of the ColorRGBA type.")]
		public string ColorAttributeName
		{
			get
			{
				return this.colorAttributeName;
			}
			set
			{
				// An empty string is accepted, but null throws.
				if (value != null)
				{
					this.colorAttributeName = value;
				}
				else
				{
					throw new MveException(this, "Null passed as color attribute name. Use an empty string when color attributa name is to be determined automatically.");
				}
			}
		}

		private string vectorAttributeName = "";

		[Description("Name of the attribute to be rendered as lines. Must be a point attribute identifier of the PointND type.")]
		public string VectorAttributeName
		{
			get
			{
				return this.vectorAttributeName;
			}
			set
			{
				if (value != null)
				{
					this.vectorAttributeName = value;
				}
				else
				{
					throw new MveException(this, "Null passed as vector attribute name. Use an empty string when vector attribute name is to be determined automatically.");
				}
			}
		}

		private int meshCount=1;
		/// <summary>
		/// Determines how many meshes must be received on the input
		/// </summary>
		[Description("Number of meshes to be loaded.")]
		public int MeshCount
		{
			get
			{
				return this.meshCount;
			}
			set
			{
				// Keeping meshCount at 1 or more makes the read loop run at least once, so
				// SetTransforms is handed a mesh read from the port rather than its initial null.
				if (value > 0)
					this.meshCount = value;
				else
					throw new MveException(this, "Mesh count for SimpleDirectXRenderer must be more than zero!");
			}
		}
        [Description("Determines whether a help text will be initially displayed or not.")]
		public bool ShowHelp
		{
			get { return showHelp; }
			set { showHelp = value; }
		}
		private System.Drawing.Size size = new System.Drawing.Size(800, 600);
		[Description("Gets or sets the size of the drawing window")]
		public System.Drawing.Size Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		private SimpleDirectXRendererWindow renderWindow;
		private Thread windowThread;
		/// <summary>
		/// Written by the window thread and read by Execute only after WaitOne returns, so Execute
		/// sees the failure from this run.
		/// </summary>
		private Exception windowError;
        
		public SimpleDirectXRenderer() : base()
		{
			base.AddInPort("TriangleMesh", typeof(TriangleMesh), true, false);
			// Lets the upstream modules know which frame the renderer is requesting next.
			base.AddOutPort("MeshIndex", typeof(MveInt), false);
			windowDisplayed = new ManualResetEvent(false);		
		}

		// Starts a window thread and blocks until all data were taken from the In port and the window is set up.
		public override void Execute()
		{
			// start renderer thread
			windowThread = new Thread(new ThreadStart(ShowRenderWindow));
			base.AddRunningThread(windowThread);
			// A background thread does not keep the process alive after the foreground threads
			// end.
			windowThread.IsBackground = true;
			// Reset before Start, so a signal left over from an earlier run cannot release WaitOne
			// before this thread has finished setup.
			windowDisplayed.Reset();
			windowError = null;
			windowThread.Start();		
			// wait until window is displayed
			windowDisplayed.WaitOne();
			// The thread stays alive to drive the window, but it is no longer tracked once setup
			// has finished.
			base.RemoveRunningThread(windowThread);
			// pass on what stopped the window thread before the window was displayed
			if (windowError != null)
				throw windowError;
		}
		
		private void ShowRenderWindow()
		{
			try
			{
				renderWindow = new SimpleDirectXRendererWindow(meshCount, sameConnectivity, showColorAttribute, colorAttributeName, showVectorAttribute, vectorAttributeName, size);

				TriangleMesh inputMesh = null;
				
				// read input meshes
				for (int i = 0; i < meshCount; i++)
				{
					// The index is published before UpdateInput, so the input is refreshed for
					// frame i. With meshCount 4, the progress reports are 0, 0.25, 0.5 and 0.75.
					base.SetOutput("MeshIndex", new MveInt(i), false);
					base.UpdateInput("TriangleMesh");
					// get the mesh
					inputMesh = (TriangleMesh)base.GetInput("TriangleMesh");
					// set the mesh
					renderWindow.SetMesh(i, inputMesh);
					// report progress 
					base.ProgressInfo((float)i / (float)meshCount);
				}
				// initialize transforms from the last mesh
				renderWindow.SetTransforms(inputMesh);
				// set help display
				renderWindow.ShowHelp = this.showHelp;
				// allow waiting thread (Execute method) to pass the renderer construction initialization
				windowDisplayed.Set();
				// show window
				renderWindow.Show();
			}
			catch(ThreadAbortException)
			{
				// stop thread
				return;
			}
			catch(Exception e)
			{
				// stop thread, Execute throws the error
				windowError = e;
				// Returning skips the render loop. The finally block still signals Execute, which
				// then rethrows the stored error.
				return;
			}
			finally
			{
				// never leave Execute waiting
				windowDisplayed.Set();
			}

			// The render loop runs on this thread, and DoEvents handles the window's messages
			// until the window is destroyed and Created becomes false.
			while(renderWindow.Created)
			{
				// render scene
				renderWindow.Render();
				// process windows messages
				System.Windows.Forms.Application.DoEvents();
			}
		}
	}
}
