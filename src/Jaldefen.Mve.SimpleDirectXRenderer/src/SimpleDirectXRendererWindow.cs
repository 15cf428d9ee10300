/*
 * Draws a series of triangle meshes in a Direct3D window and lets the user turn, move and scale
 * them and step or play through them. The constructor allocates per-mesh slots (a single shared
 * slot for triangles and index buffers when connectivity is shared) and creates the device.
 * SetMesh fills one slot and builds its buffers, SetTransforms fits the view to a bounding box,
 * and Render, run on Paint, draws the current slot with optional normal and vector lines and help
 * text. The key and mouse handlers only change the shared matrices, light angles and switches that
 * the next Render reads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Mve.SimpleDirectXRenderer
{
    internal class SimpleDirectXRendererWindow : Form
    {
        /// <summary>
        /// Created by D3DInit and stays null if creation throws; initFonts, initBuffers and Render
        /// all use it.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Device device = null;
        /// <summary>
        /// Set when Present or TestCooperativeLevel reports a lost device; the next Render then
        /// tries to reset the device before it draws.
        /// </summary>
        private bool deviceLost;

        /// <summary>
        /// Kept after creation because Reset needs the same parameters and DoDeviceResizing reads
        /// Windowed from them.
        /// </summary>
        private Microsoft.DirectX.Direct3D.PresentParameters presentParameters = null;

        private bool showHelp = true;
        public bool ShowHelp { 
            get { return showHelp; }
            set { showHelp = value; }
        }
        private bool autorun = false;
        private bool showColor = false;
        private bool showVectors = false;
        private bool showNormals = false;
        private string colorAttrName = "";
        private string vectorAttrName = "";

        private int meshCount = 0;
        public int MeshCount
        {
            get { return meshCount; }
        }
        /// <summary>
        /// SetMesh sets this to the slot it just filled, and the ',' '.' keys and autorun move it
        /// from there.
        /// </summary>
        private int currentMesh = -1; //showing nothing

        /// <summary>
        /// The world matrix is toCenter * scale * transformation; with Direct3D's row vectors the
        /// mesh is centred first, then scaled, then given the user's accumulated turns and moves.
        /// </summary>
        private Matrix toCenter = Matrix.Identity, transformation = Matrix.Identity, scale = Matrix.Identity;
        private BoundingBox bb = null;
        
        private bool mouseLeft = false;
        private bool mouseRight = false;
        private bool lightMoving = false;
        private bool wireFrame = false;
        private bool lighting = true;
        /// <summary>
        /// Holds a Cull value as an int so the 'c' key can step through it; Direct3D numbers None
        /// 1, Clockwise 2 and CounterClockwise 3.
        /// </summary>
        private int culling = (int)Cull.None;

        /// <summary>
        /// Indexed by mesh number, one slot per mesh; triangles has one slot only when connectivity
        /// is shared.
        /// </summary>
        private UniformDataArray []points;
        private Jaldefen.Mve.Visualization.UniformDataArray[] triangles, normals, colors, vectors;

        /// <summary>
        /// When true, every mesh is drawn with the triangles of mesh 0, so only slot 0 of
        /// triangles, ibs and nibs is filled and read.
        /// </summary>
        private bool sameCon;
        /// <summary>
        /// Each vertex buffer holds 2 * vertCount vertices: the points, then the far ends of their
        /// normal lines (vbs) or vector lines (vvbs), so one line index buffer serves both.
        /// </summary>
        private Microsoft.DirectX.Direct3D.VertexBuffer[] vbs, vvbs;
        /// <summary>
        /// ibs hold three indices per triangle; nibs hold the pairs (i, i + vertCount) that join
        /// each point to its line end.
        /// </summary>
        private Microsoft.DirectX.Direct3D.IndexBuffer[] ibs, nibs;
        /// <summary>
        /// Radians, changed by mouse moves while 'l' is held and turned into the light direction in
        /// setupDevice.
        /// </summary>
        private float lightAzimuth = 0, lightElevation = 0;

        /// <summary>
        /// Render appends the current mesh index and the vertex and triangle counts below this
        /// text.
        /// </summary>
        private string helpString =
                        "Simple DirectX Renderer\n" +
                        "-----------------------\n" +
                        "\n" +
                        "Left mouse - rotate object\n" +
                        "Right mouse - move object\n" +
                        "Mouse wheel - scale object\n" +
                        "'l' + mouse move - move light\n" +
                        "\n" +
                        "    'w'\n" +
                        "'a' 's' 'd' - move object\n" +
                        "\n" +
                        "'r' 'f' - scale object\n" +
                        "\n" +
                        "'t' 'g' - rotate object elevation\n" +
                        "'h' 'j' - rotate obejct azimuth\n" +
                        "\n" +
                        "'z' - wireframe/solid\n" +
                        "'x' - lighting on/off\n" +
                        "'c' - culling off/ccw/cw\n" +
                        "'n' - show normals on/off\n" +
                        "'v' - help on/off\n" +
                        "\n" +
                        "'<' '>' - previous/next frame\n" +
                        "'m' - play 25fps"; 

        /// <summary>
        /// Last mouse position, updated at the end of every move event so each move works on the
        /// change since the previous event.
        /// </summary>
        private Point mousePosition;

        private Microsoft.DirectX.Direct3D.Font helpFont;

        /// <summary>
        /// Fills slot index from the mesh, builds its GPU buffers and makes it the shown mesh. The
        /// mesh needs a "normals" attribute, read whatever the options are, and Triangle cells;
        /// each point attribute is read by vertex index alongside the points.
        /// </summary>
        public void SetMesh(int index, TriangleMesh mesh)
        {
            BoundingBox bbox = mesh.BoundingBox;

            this.points[index] = mesh.Points;

            // With shared connectivity only mesh 0 gives its triangles; the others are drawn with
            // them.
            if (!sameCon || index == 0)
                triangles[index] = mesh.GetCells(typeof(Triangle))[0];

            // Colour and vector arrays exist only when their option is on, so they are read only
            // then.
            if (showColor)
                colors[index] = getPointAttrs(mesh, colorAttrName, typeof(ColorRGBA));

            if (showVectors)
                vectors[index] = getPointAttrs(mesh, vectorAttrName, typeof(PointND));

            normals[index] = mesh.GetPointAttrs("normals");

            // Must come after the arrays above are filled, since initBuffers reads them through
            // the same index.
            initBuffers(index, bbox);
            currentMesh = index;
        }

        // the named point attribute or, when the name is empty, the one of the given type
        private UniformDataArray getPointAttrs(TriangleMesh mesh, string name, Type type)
        {
            // An empty name means search by element type instead of by name.
            if (name != "")
                return mesh.GetPointAttrs(name);

            UniformDataArray found = null;
            // If several attributes have the type, the last one listed wins; none found raises an
            // MveException naming the type.
            foreach (string id in mesh.GetPointAttrsIds())
            {
                UniformDataArray temp = mesh.GetPointAttrs(id);
                if (temp.ElemType == type)
                    found = temp;
            }

            if (found == null)
                throw new MveException(this, type.Name + " attribute not found.");
            return found;
        }

        /// <summary>
        /// Sets the centring matrix from the box midpoint and multiplies a fit-to-window factor
        /// into scale; since scale is multiplied, not replaced, repeated calls compound.
        /// </summary>
        public void SetTransforms(TriangleMesh mesh)
        {
            //Setup matrixes
            bb = mesh.BoundingBox;

            toCenter = Matrix.Identity *
                       Matrix.Translation((float)-bb.MidPoint[0],
                                          (float)-bb.MidPoint[1],
                                          (float)-bb.MidPoint[2]);
        
            // Only the x and y extents are used; depth does not affect the fit.
            float h = (float)(bb.MaxPoint[1] - bb.MinPoint[1]), w = (float)(bb.MaxPoint[0] - bb.MinPoint[0]);
            float aspectRatio = (float)ClientSize.Width / (float)ClientSize.Height;
            // Example: h = 2, w = 4 in an 800 x 600 client area gives scale1 = 0.5 and scale2 =
            // 1.333 / 4 = 0.333, so the else-if chain picks 0.5.
            float scale1 = 1f / h;
            float scale2 = aspectRatio / w;

            // A box flat in y uses the width factor and one flat in x the height factor, so the
            // zero extent's infinite factor is not chosen.
            if (h == 0)
                scale *= Matrix.Scaling(scale2, scale2, scale2);
            else if (w == 0)
                scale *= Matrix.Scaling(scale1, scale1, scale1);
            else if (scale1 > scale2)
                scale *= Matrix.Scaling(scale1, scale1, scale1);
            else
                scale *= Matrix.Scaling(scale2, scale2, scale2);
        }

        /// <summary>
        /// Allocates the per-mesh slots from the options, then creates the device; paint and input
        /// handlers are attached only if device creation succeeded.
        /// </summary>
        public SimpleDirectXRendererWindow(int meshCount, bool sameConnectivity, bool showColorAttribute, string colorAttributeName, bool showVectorAttribute, string vectorAttributeName, System.Drawing.Size size)
        {   
            showColor = showColorAttribute;
            colorAttrName = colorAttributeName;
            showVectors = showVectorAttribute;
            vectorAttrName = vectorAttributeName;

            this.meshCount = meshCount;
            this.sameCon = sameConnectivity;
            points = new UniformDataArray[meshCount];

            // Shared connectivity needs only one triangle array and one pair of index buffers.
            if (sameCon)
            {
                ibs = new IndexBuffer[1];
                nibs = new IndexBuffer[1];
                triangles = new UniformDataArray[1];
            }
            else
            {
                ibs = new IndexBuffer[meshCount];
                nibs = new IndexBuffer[meshCount];
                triangles = new UniformDataArray[meshCount];
            }

            vbs = new VertexBuffer[meshCount];
            normals = new UniformDataArray[meshCount];

            if (showColor)
            {
                colors = new UniformDataArray[meshCount];
            }

            if (showVectors)
            {
                vectors = new UniformDataArray[meshCount];
                vvbs = new VertexBuffer[meshCount];
            }

            Size = size;
            Text = "Simple DirectX Renderer for MVE2";

            // On failure the window stays up with no handlers, so it neither draws nor reacts.
            if (D3DInit())
            {
                initFonts();

                Paint += this.SimpleDirectXRendererWindow_Paint;

                KeyPress += SimpleDirectXRendererWindow_KeyPress;
                KeyUp += SimpleDirectXRendererWindow_KeyUp;

                MouseDown += SimpleDirectXRendererWindow_MouseDown;
                MouseUp += SimpleDirectXRendererWindow_MouseUp;
                MouseMove += SimpleDirectXRendererWindow_MouseMove;
                MouseWheel += SimpleDirectXRendererWindow_MouseWheel;
            }
        }

        /// <summary>
        /// Needs the device, so it runs only after D3DInit succeeded.
        /// </summary>
        private void initFonts()
        {
            System.Drawing.Font font = new System.Drawing.Font(FontFamily.GenericMonospace, 10.0f);
            helpFont = new Microsoft.DirectX.Direct3D.Font(device, font);
        }

        /// <summary>
        /// Creates a windowed hardware device with one back buffer in the current display format
        /// and a 16-bit depth buffer; returns false and prints the message if DirectX throws.
        /// </summary>
        private bool D3DInit()
        {
            try
            {
                DisplayMode dm = Manager.Adapters[Manager.Adapters.Default.Adapter].CurrentDisplayMode;

                presentParameters = new PresentParameters();
                presentParameters.Windowed = true;
                presentParameters.BackBufferCount = 1;
                presentParameters.BackBufferFormat = dm.Format;
                // In windowed mode a zero width and height make Direct3D take the size of the
                // window's client area.
                presentParameters.BackBufferWidth = 0;
                presentParameters.BackBufferHeight = 0;
                presentParameters.SwapEffect = SwapEffect.Flip;
                presentParameters.EnableAutoDepthStencil = true;
                presentParameters.AutoDepthStencilFormat = DepthFormat.D16;

                device = new Device(0, DeviceType.Hardware, this,
                                    CreateFlags.HardwareVertexProcessing | CreateFlags.PureDevice,
                                    presentParameters);

                // Managed DirectX raises this before it resets the device on a window resize.
                device.DeviceResizing += new CancelEventHandler(this.DoDeviceResizing);
            }
            catch (DirectXException e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Leaving Cancel false lets the device be reset to the new window size; the parameters
        /// here are always windowed, so resizing is always allowed.
        /// </summary>
        protected virtual void DoDeviceResizing(object sender, CancelEventArgs e)
        {
            if (presentParameters.Windowed)
                e.Cancel = false;
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Fills the vertex buffer for slot index, the vector buffer when vectors are shown, and,
        /// for a slot that owns connectivity, the triangle and line index buffers. The bb argument
        /// is the mesh's own box, not the field.
        /// </summary>
        private void initBuffers(int index, BoundingBox bb)
        {
            PointND pnd = (PointND)bb.MaxPoint - (PointND)bb.MinPoint;
            double bbDiag = Math.Sqrt((double)pnd.dotProduct(pnd));
            // Normal lines are 5% of the box diagonal long; a cube from -1 to 1 has diagonal
            // sqrt(12) = 3.46, so a unit normal gives a line about 0.17 long.
            double normalScale = bbDiag * 0.05;
            int vertCount = points[index].Count;

            if (showColor)
            {
                vbs[index] = new Microsoft.DirectX.Direct3D.VertexBuffer(
                    typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored),
                    vertCount * 2,
                    device,
                    Usage.WriteOnly,
                    Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored.Format,
                    Pool.Managed);

                Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored[] verts =
                    (Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored[])(vbs[index].Lock(0, 0));

                for (int v = 0; v < vertCount; v++)
                {
                    Point3D p = (Point3D)points[index][v];
                    Normal3D norm = (Normal3D)normals[index][v];

                    verts[v].Position = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                    // The normals sent for lighting are the negated mesh normals; the normal lines
                    // below still run along the unnegated ones.
                    verts[v].Nx =  (float)-norm.Nx;
                    verts[v].Ny =  (float)-norm.Ny;
                    verts[v].Nz =  (float)-norm.Nz;
                    // Colour packed as a 32-bit ARGB int, the form Direct3D vertex colours take.
                    verts[v].Color = ((ColorRGBA)colors[index][v]).GetInt();

                    // Second half of the buffer: the point moved along its normal, the far end of
                    // its normal line.
                    verts[v + vertCount].Position = new Vector3((float)(p.X + norm.Nx * normalScale), (float)(p.Y + norm.Ny * normalScale), (float)(p.Z + norm.Nz * normalScale));
                    verts[v + vertCount].Nx = (float)-norm.Nx;
                    verts[v + vertCount].Ny = (float)-norm.Ny;
                    verts[v + vertCount].Nz = (float)-norm.Nz;
                    verts[v + vertCount].Color = ((ColorRGBA)colors[index][v]).GetInt();
                }

                vbs[index].Unlock();
            }
            else
            {
                vbs[index] = new Microsoft.DirectX.Direct3D.VertexBuffer(
                    typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal),
                    2 * vertCount,
                    device,
                    Usage.WriteOnly,
                    Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal.Format,
                    Pool.Managed);

                Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal[] verts =
                    (Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal[])(vbs[index].Lock(0, 0));

                for (int v = 0; v < vertCount; v++)
                {
                    Point3D p = (Point3D)points[index][v];
                    Normal3D norm = (Normal3D)normals[index][v];

                    verts[v].Position = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                    verts[v].Nx = (float)-norm.Nx;
                    verts[v].Ny = (float)-norm.Ny;
                    verts[v].Nz = (float)-norm.Nz;

                    verts[v + vertCount].Position = new Vector3((float)(p.X + norm.Nx * normalScale), (float)(p.Y + norm.Ny * normalScale), (float)(p.Z + norm.Nz * normalScale));
                    verts[v + vertCount].Nx = (float)-norm.Nx;
                    verts[v + vertCount].Ny = (float)-norm.Ny;
                    verts[v + vertCount].Nz = (float)-norm.Nz;
                }

                vbs[index].Unlock();
            }

            // Vector lines are drawn at full attribute length, unscaled, using its first three
            // components; the points' normals are copied so lighting treats them like the mesh.
            if (showVectors)
            {
                //a line from each point to the point plus its vector
                vvbs[index] = new Microsoft.DirectX.Direct3D.VertexBuffer(
                    typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal),
                    2 * vertCount,
                    device,
                    Usage.WriteOnly,
                    Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal.Format,
                    Pool.Managed);

                Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal[] verts =
                    (Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal[])(vvbs[index].Lock(0, 0));

                for (int v = 0; v < vertCount; v++)
                {
                    Point3D p = (Point3D)points[index][v];
                    PointND vec = (PointND)vectors[index][v];
                    Normal3D norm = (Normal3D)normals[index][v];

                    verts[v].Position = new Vector3((float)p.X, (float)p.Y, (float)p.Z);
                    verts[v + vertCount].Position = new Vector3((float)(p.X + vec[0]), (float)(p.Y + vec[1]), (float)(p.Z + vec[2]));
                    verts[v].Nx = verts[v + vertCount].Nx = (float)-norm.Nx;
                    verts[v].Ny = verts[v + vertCount].Ny = (float)-norm.Ny;
                    verts[v].Nz = verts[v + vertCount].Nz = (float)-norm.Nz;
                }

                vvbs[index].Unlock();
            }

            // Equivalent to !sameCon || index == 0: every slot when connectivity differs, only
            // slot 0 when it is shared.
            if (!sameCon || (sameCon && index == 0))
            {
                // 32-bit indices, three per triangle, in the triangle's V1, V2, V3 order.
                ibs[index] = new Microsoft.DirectX.Direct3D.IndexBuffer(typeof(int), triangles[index].Count * 3, device, Usage.WriteOnly, Pool.Managed);

                int[] indices = (int[])(ibs[index].Lock(0, 0));

                for (int i = 0; i < triangles[index].Count; i++)
                {
                    Triangle t = (Triangle)triangles[index][i];
                    indices[3 * i] = t.V1;
                    indices[3 * i + 1] = t.V2;
                    indices[3 * i + 2] = t.V3;
                }

                ibs[index].Unlock();

                // Example: with 8 vertices the indices are 0,8, 1,9, ..., 7,15, one line per
                // point.
                nibs[index] = new Microsoft.DirectX.Direct3D.IndexBuffer(typeof(int), vertCount * 2, device, Usage.WriteOnly, Pool.Managed);

                indices = (int[])(nibs[index].Lock(0, 0));

                for (int i = 0; i < vertCount; i++)
                {
                    indices[2 * i] = i;
                    indices[2 * i + 1] = i + vertCount;
                }

                nibs[index].Unlock();
            }
        }

        /// <summary>
        /// Reapplies the switches each frame, plus one grey directional light whose direction comes
        /// from the two angles.
        /// </summary>
        private void setupDevice()
        {
            if (wireFrame)
                device.RenderState.FillMode = FillMode.WireFrame;
            else
                device.RenderState.FillMode = FillMode.Solid;
            if (lighting)
                device.RenderState.Lighting = true;
            else
                device.RenderState.Lighting = false;
            device.RenderState.CullMode = (Cull)culling;
            device.RenderState.NormalizeNormals = true;

            device.Lights[0].Type = LightType.Directional;
            device.Lights[0].Position = new Vector3(10, 10, 10);
            // With both angles 0 the direction is (1, 0, 0); raising elevation tilts it towards
            // +y.
            device.Lights[0].Direction = new Vector3((float)(Math.Cos(-lightAzimuth) * Math.Cos(lightElevation)), (float)(Math.Sin(lightElevation)), (float)(Math.Sin(-lightAzimuth) * Math.Cos(lightElevation)));
            device.Lights[0].Diffuse = System.Drawing.Color.FromArgb(128, 128, 128);
            device.Lights[0].Enabled = true;
        }

        /// <summary>
        /// Leaving the background unpainted keeps WinForms from filling the client area before
        /// Render draws over it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            //do not erase background
            return;
        }

        /// <summary>
        /// Draws one frame. While the device is lost, TestCooperativeLevel throws and the frame is
        /// skipped until the device can be reset; a device that can be reset is reset with the
        /// stored parameters and drawing goes on.
        /// </summary>
        public void Render()
        {
            if (deviceLost)
            {
                try
                {
                    device.TestCooperativeLevel();
                }
                catch (DeviceLostException)
                {
                    deviceLost = true;
                    return;
                }
                catch (DeviceNotResetException)
                {
                    try
                    {
                        device.Reset(presentParameters);
                        deviceLost = false;
                    }
                    catch (DeviceLostException)
                    {
                        deviceLost = true;
                        return;
                    }
                }
            }

            device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, Color.Black, 1f, 0);
            device.BeginScene();
            
            setupDevice();

            // 45 degree field of view, the client aspect, depth from 0.01 to 50; the view pushes
            // the scene 5 units along +z, in front of the camera.
            device.Transform.Projection = Matrix.PerspectiveFovLH((float)System.Math.PI / 4, (float)ClientSize.Width / (float)ClientSize.Height, 0.01f, 50.0f);
            device.Transform.View = Matrix.Identity * Matrix.Translation(0, 0, 5);
            device.Transform.World = toCenter * scale * transformation;

            if (currentMesh > -1)
            {
                if (autorun)
                {
                    // TickCount is masked non-negative and divided by 40 ms, giving 25 meshes a
                    // second; at 1000 ms with 10 meshes it shows mesh 25 % 10 = 5.
                    currentMesh = (System.Environment.TickCount & int.MaxValue) / 40 % meshCount;
                }

                device.SetStreamSource(0, vbs[currentMesh], 0);

                if (showColor)
                    device.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored.Format;
                else
                    device.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal.Format;

                // Vertices always come from the current slot, triangles from slot 0 when
                // connectivity is shared.
                device.Indices = ibs[sameCon ? 0 : currentMesh];

                //render mesh
                Microsoft.DirectX.Direct3D.Material meshMaterial = new Microsoft.DirectX.Direct3D.Material();
                meshMaterial.Diffuse = System.Drawing.Color.FromArgb(255, 255, 255);
                device.Material = meshMaterial;
                // Only the first point-count vertices are drawn as triangles; the normal-line ends
                // in the second half are not used here.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, points[sameCon ? 0 : currentMesh].Count, 0, triangles[sameCon ? 0 : currentMesh].Count);

                if (showNormals)
                {
                    //render normals
                    meshMaterial = new Microsoft.DirectX.Direct3D.Material();
                    meshMaterial.Diffuse = System.Drawing.Color.FromArgb(255, 0, 0);
                    device.Material = meshMaterial;
                    device.Indices = nibs[sameCon ? 0 : currentMesh];
                    // Uses both halves of the buffer, 2 * count vertices, as count separate lines.
                    device.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, 2 * points[sameCon ? 0 : currentMesh].Count, 0, points[sameCon ? 0 : currentMesh].Count);
                }

                if (showVectors)
                {
                    //render vectors
                    device.SetStreamSource(0, vvbs[currentMesh], 0);
                    device.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal.Format;
                    meshMaterial = new Microsoft.DirectX.Direct3D.Material();
                    meshMaterial.Diffuse = System.Drawing.Color.FromArgb(0, 255, 0);
                    device.Material = meshMaterial;
                    device.Indices = nibs[sameCon ? 0 : currentMesh];
                    device.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, 2 * points[sameCon ? 0 : currentMesh].Count, 0, points[sameCon ? 0 : currentMesh].Count);
                }
            }

            if (showHelp)
            {
                // The counts shown are those of slot 0, not of the current mesh.
                string helpStatistic = "\n\n" + points[0].Count + " vertices\n" + triangles[0].Count + " triangles";
                helpFont.DrawText(null, helpString + "\n\n" + currentMesh.ToString() + helpStatistic, new Rectangle(10, 10, ClientSize.Width - 10, ClientSize.Height - 10), DrawTextFormat.Left | DrawTextFormat.Top | DrawTextFormat.NoClip, Color.FromArgb(255, 255, 255));
            }
            
            device.EndScene();
            try
            {
                // A device lost while presenting is only flagged; the next Render handles it.
                device.Present();
            }
            catch (DeviceLostException)
            {
                deviceLost = true;
            }
        }

        /// <summary>
        /// Only drawing path: a frame is drawn when the window gets a paint message.
        /// </summary>
        private void SimpleDirectXRendererWindow_Paint(object sender, PaintEventArgs e)
        {
            Render();
        }

        private void SimpleDirectXRendererWindow_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Each case multiplies onto the accumulated transformation, so the step acts after the
            // earlier moves and turns.
            switch (e.KeyChar)
            {
                //object transformation
                case 'a':
                    transformation *= Matrix.Translation(-0.1f, 0, 0);
                    break;
                case 's':
                    transformation *= Matrix.Translation(0, -0.1f, 0);
                    break;
                case 'd':
                    transformation *= Matrix.Translation(0.1f, 0, 0);
                    break;
                case 'w':
                    transformation *= Matrix.Translation(0, 0.1f, 0);
                    break;
                case 'r':
                    transformation *= Matrix.Scaling(1.1f, 1.1f, 1.1f);
                    break;
                case 'f':
                    transformation *= Matrix.Scaling(0.9f, 0.9f, 0.9f);
                    break;
                case 't':
                    transformation *= Matrix.RotationX(0.1f);
                    break;
                case 'g':
                    transformation *= Matrix.RotationX(-0.1f);
                    break;
                case 'h':
                    transformation *= Matrix.RotationY(-0.1f);
                    break;
                case 'j':
                    transformation *= Matrix.RotationY(0.1f);
                    break;

                //functions
                case 'z':
                    wireFrame = !wireFrame;
                    break;
                case 'x':
                    lighting = !lighting;
                    break;
                case 'v':
                    showHelp = !showHelp;
                    break;
                case 'l':
                    lightMoving = true;
                    break;
                case 'c':
                    // Steps 1 to 2 to 3 and back to 1, that is None, Clockwise, CounterClockwise.
                    culling++;
                    if (culling == 4)
                        culling = 1;
                    break;
                // Wraps around: with 3 meshes, ',' from 0 gives 2 and '.' from 2 gives 0.
                case ',':
                    currentMesh--;
                    if (currentMesh < 0)
                        currentMesh = meshCount - 1;
                    break;
                case '.':
                    currentMesh++;
                    if (currentMesh == MeshCount)
                        currentMesh = 0;
                    break;
                case 'm':
                    autorun = !autorun;
                    break;
                case 'n':
                    showNormals = !showNormals;
                    break;
                    
            }
        }

        private void SimpleDirectXRendererWindow_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                mouseLeft = true;
            if (e.Button == MouseButtons.Right)
                mouseRight = true;
        }

        private void SimpleDirectXRendererWindow_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                mouseLeft = false;
            if (e.Button == MouseButtons.Right)
                mouseRight = false;
        }

        private void SimpleDirectXRendererWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // Turns by pixel change / 100 radians, so a 50-pixel drag turns 0.5 radians.
            if (mouseLeft)
            {
                int diffx, diffy;
                diffx = mousePosition.X - e.X;
                diffy = mousePosition.Y - e.Y;
                transformation *= Matrix.RotationY(diffx / 100.0f);
                transformation *= Matrix.RotationX(diffy / 100.0f);
            }
            if (mouseRight)
            {
                int diffx, diffy;
                diffx = e.X - mousePosition.X;
                diffy = mousePosition.Y - e.Y;
                // Moves 0.01 units per pixel; y is flipped because screen y grows downward.
                transformation *= Matrix.Translation(diffx / 100.0f, diffy / 100.0f, 0);
            }
            // Moves the light only between an 'l' key press and its key-up.
            if (lightMoving)
            {
                int diffx, diffy;
                diffx = mousePosition.X - e.X;
                diffy = mousePosition.Y - e.Y;
                lightAzimuth += diffx / 100.0f;
                lightElevation += diffy / 100.0f;
            }
            mousePosition = new Point(e.X, e.Y);
        }

        private void SimpleDirectXRendererWindow_MouseWheel(object sender, MouseEventArgs e)
        {
            int diffy = e.Delta;
            // 1.001 to the power of the wheel delta: one notch of 120 scales by about 1.127, one
            // back by about 0.887.
            float fac = (float)(Math.Pow(1.001, diffy));
            scale *= Matrix.Scaling(fac, fac, fac);
        }

        private void SimpleDirectXRendererWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // Ends the light moving that the 'l' key press started.
            if (e.KeyCode == Keys.L)
                lightMoving = false;
        }
    }
}
