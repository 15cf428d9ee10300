// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D): only what the renderer windows call.
// It draws nothing. The device is never lost. At each Present it writes one line to standard output,
// when it differs from the last one written for that window: the window's Text, what was drawn since
// BeginScene with the highest vertex index that it read from the index buffer, the view and world
// transforms, the light's direction and the text drawn with Font.DrawText.

#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Microsoft.DirectX.Direct3D
{
	public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }
	public enum FillMode { WireFrame = 2, Solid = 3 }
	public enum LightType { Directional = 3 }
	public enum DeviceType { Hardware = 1 }
	[Flags] public enum CreateFlags { PureDevice = 0x10, HardwareVertexProcessing = 0x40 }
	public enum Format { X8R8G8B8 = 22 }
	public enum SwapEffect { Flip = 2 }
	public enum DepthFormat { D16 = 80 }
	public enum MultiSampleType { None = 0 }
	public enum BackBufferType { Mono = 0 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum Usage { WriteOnly = 8 }
	public enum Pool { Managed = 1 }
	public enum PrimitiveType { LineList = 2, TriangleList = 4 }
	[Flags] public enum DrawTextFormat { Left = 0, Top = 0, NoClip = 0x100 }
	[Flags] public enum VertexFormats { Position = 0x2, Normal = 0x10, Diffuse = 0x40 }

	public class DeviceLostException : DirectXException
	{
	}

	public class DeviceNotResetException : DirectXException
	{
	}

	public struct DisplayMode
	{
		public Format Format;
	}

	public class AdapterInformation
	{
		private int adapter;

		internal AdapterInformation(int adapter)
		{
			this.adapter = adapter;
		}

		public int Adapter
		{
			get { return this.adapter; }
		}

		public DisplayMode CurrentDisplayMode
		{
			// The format is fixed in this stub, whereas Direct3D reports the adapter's actual
			// current display mode.
			get { return new DisplayMode { Format = Format.X8R8G8B8 }; }
		}
	}

	public class AdapterListCollection
	{
		public AdapterInformation this[int adapter]
		{
			get { return new AdapterInformation(adapter); }
		}

		public AdapterInformation Default
		{
			get { return this[0]; }
		}
	}

	public static class Manager
	{
		public static AdapterListCollection Adapters
		{
			get { return new AdapterListCollection(); }
		}
	}

	public class PresentParameters
	{
		public bool Windowed;
		public int BackBufferCount;
		public Format BackBufferFormat;
		public int BackBufferWidth;
		public int BackBufferHeight;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
		public Control DeviceWindow;
	}

	public class CustomVertex
	{
		public struct PositionNormal
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
			public Vector3 Position;
			public float Nx, Ny, Nz;
		}

		public struct PositionNormalColored
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
			public Vector3 Position;
			public float Nx, Ny, Nz;
			public int Color;
		}
	}

	public class VertexBuffer
	{
		private Array vertices;

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			this.vertices = Array.CreateInstance(typeVertexType, numVerts);
		}

		/// <summary>
		/// The offset and size are ignored and the whole array is returned, so writes land in it at
		/// once and Unlock has nothing to commit; Direct3D locks only the given range unless the
		/// size is zero.
		/// </summary>
		public Array Lock(int offsetToLock, int sizeToLock)
		{
			return this.vertices;
		}

		public void Unlock()
		{
		}
	}

	public class IndexBuffer
	{
		private Array indices;

		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
		{
			this.indices = Array.CreateInstance(typeIndexType, numberIndices);
		}

		public Array Lock(int offsetToLock, int sizeToLock)
		{
			return this.indices;
		}

		public void Unlock()
		{
		}
	}

	public struct Material
	{
		public Color Diffuse;
	}

	public class Light
	{
		public LightType Type;
		public Vector3 Position;
		public Vector3 Direction;
		public Color Diffuse;
		public bool Enabled;
	}

	public class LightsCollection
	{
		private Dictionary<int, Light> lights = new Dictionary<int, Light>();

		public Light this[int index]
		{
			get
			{
				if (!this.lights.ContainsKey(index))
					this.lights[index] = new Light();
				return this.lights[index];
			}
		}
	}

	public class RenderStates
	{
		public FillMode FillMode;
		public bool Lighting;
		public Cull CullMode;
		public bool NormalizeNormals;
	}

	public class Transforms
	{
		public Matrix Projection;
		public Matrix View;
		public Matrix World;
	}

	public class Surface : IDisposable
	{
		public void ReleaseGraphics()
		{
		}

		public void Dispose()
		{
		}
	}

	public class Sprite
	{
	}

	public class Device
	{
		private Control window;
		private List<string> drawn = new List<string>();
		private Dictionary<Control, string> lastLines = new Dictionary<Control, string>();
		internal string text = "";

		public RenderStates RenderState = new RenderStates();
		public LightsCollection Lights = new LightsCollection();
		public Transforms Transform = new Transforms();
		public VertexFormats VertexFormat;
		public IndexBuffer Indices;
		public Material Material;
		public Surface DepthStencilSurface;

		/// <summary>
		/// Never raised in this stub, unlike Managed DirectX, which raises it when the device
		/// window is resized, before the device is reset.
		/// </summary>
		public event CancelEventHandler DeviceResizing;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			this.window = presentationParameters[0].DeviceWindow ?? renderWindow;
		}

		public void TestCooperativeLevel()
		{
		}

		/// <summary>
		/// Ignores the new parameters in this stub, so back buffer sizes never change; Direct3D
		/// resizes the swap chain to them.
		/// </summary>
		public void Reset(params PresentParameters[] presentationParameters)
		{
		}

		public Surface CreateDepthStencilSurface(int width, int height, DepthFormat format, MultiSampleType multiSample, int multiSampleQuality, bool discard)
		{
			return new Surface();
		}

		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget)
		{
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
		}

		public void BeginScene()
		{
			this.drawn.Clear();
			this.text = "";
		}

		public void EndScene()
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
			Array indices = this.Indices.Lock(0, 0);
			long highest = 0;
			for (int i = startIndex; i < startIndex + primCount * (primitiveType == PrimitiveType.LineList ? 2 : 3); i++)
				highest = Math.Max(highest, Convert.ToInt64(indices.GetValue(i)));
			this.drawn.Add(string.Format("draw {0} {1} {2} {3} lighting {4} cull {5} diffuse {6:x8} up to vertex {7}", primitiveType, primCount,
				this.VertexFormat, this.RenderState.FillMode, this.RenderState.Lighting ? "on" : "off", this.RenderState.CullMode, this.Material.Diffuse.ToArgb(), baseVertex + highest));
		}

		public void Present()
		{
			Present(this.window);
		}

		internal void Present(Control window)
		{
			string line = window.Text + ": " + string.Join("; ", this.drawn) + "; view " + this.Transform.View + "; world " + this.Transform.World +
				"; light " + this.Lights[0].Direction + "; text " + this.text.Replace("\n", "|");
			string last;
			if (!this.lastLines.TryGetValue(window, out last) || last != line)
			{
				this.lastLines[window] = line;
				Console.WriteLine(line);
			}
		}
	}

	public class SwapChain : IDisposable
	{
		private Device device;
		private Control window;
		private bool disposed;

		public SwapChain(Device device, PresentParameters presentationParameters)
		{
			this.device = device;
			this.window = presentationParameters.DeviceWindow;
		}

		public bool Disposed
		{
			get { return this.disposed; }
		}

		public void Dispose()
		{
			this.disposed = true;
		}

		public Surface GetBackBuffer(int backBuffer, BackBufferType backBufferType)
		{
			return new Surface();
		}

		public void Present()
		{
			this.device.Present(this.window);
		}
	}

	public class Font : IDisposable
	{
		private Device device;

		public Font(Device device, System.Drawing.Font font)
		{
			this.device = device;
		}

		public void DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
		{
			this.device.text += text;
		}

		public void Dispose()
		{
		}
	}
}
