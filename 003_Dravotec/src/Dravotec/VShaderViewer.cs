/*
 * Shows a vertex shader applied to a flat grid of (u, v) points in a Direct3D control and turns
 * the model with a mouse trackball. ViewerInit creates the device, the vertex and index buffers,
 * the vertex declaration and the camera, and setting ShaderCode then compiles the shader on that
 * device. Each render combines the trackball rotation with the view and projection and moves the
 * eye into model space. It hands both to the OnSetConsts subscriber and then draws the grid.
 * Dragging builds up rotation in m_qRot and renders at once.
 */
namespace Dravotec
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    using SimpDXCtrl;

    public partial class VShaderViewer : DX9WinCtrl
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// mat is the transposed rotation*view*projection matrix, and eye is the camera position in
        /// the model's unrotated space.
        /// </summary>
        public delegate void SetConstsHandler(Device device, Matrix mat, Vector3 eye);
        public event SetConstsHandler OnSetConsts;


        private VertexBuffer m_pVB = null;
        private IndexBuffer m_pIB = null;
        private VertexShader m_Shader = null;
        private VertexDeclaration m_Decl = null;
        private int m_NumVertices;
        private int m_NumIndices;

        private string m_shaderString;
        public string ShaderCode
        {
            set
            {
                // A null value is ignored and the current shader is kept; otherwise d3dDevice must
                // already exist.
                if (value != null)
                {
                    GraphicsStream code = ShaderLoader.FromString(value, null, 0);

                    m_Shader = new VertexShader(d3dDevice, code);
                    code.Close();
                    m_shaderString = value;
                }
            }
        }

        public VShaderViewer()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        #region Component Designer generated code
        private void InitializeComponent()
        {
			this.Name = "VShaderViewer";
			this.Size = new System.Drawing.Size(720, 712);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ViewCtrl_MouseUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ViewCtrl_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ViewCtrl_MouseDown);

		}
        #endregion

		private int m_uverts, m_vverts;
		public void ViewerInit()
		{
			// Uses a 15 by 15 grid.
			ViewerInit(15, 15);
		}

		/// <summary>
		/// Creates the device, builds a grid of uverts x vverts (u, v) vertices, each running evenly
		/// from -0.5 to 0.5, and sets the camera; the shader code is set after this.
		/// </summary>
		public void ViewerInit(int uverts, int vverts)
		{
			m_uverts = uverts;
			m_vverts = vverts;
			StartUp();
			OnRender += new Render(ShaderRender);
			d3dDevice.Disposing += new EventHandler(InvalidateDeviceObjects);

			// Vertex (i, j) is stored at j*uverts + i. With uverts = 3 the x values are -0.5, 0
			// and 0.5, and each side needs at least 2 vertices so that uverts - 1 is not zero.
			m_NumVertices = uverts * vverts;
			Vector2[] verts = new Vector2[m_NumVertices];
			for (int j = 0; j < vverts; j++)
				for (int i = 0; i < uverts; i++)
					verts[j * uverts + i] = new Vector2(i / (uverts - 1f) - 0.5f, j / (vverts - 1f) - 0.5f);
			m_pVB = new VertexBuffer(typeof(Vector2), m_NumVertices, d3dDevice, Usage.WriteOnly, VertexFormats.None, Pool.Managed);
			m_pVB.SetData(verts, 0, LockFlags.None);

			// Two triangles a cell, (a, b, c) and (b, d, c), which the eye on the +z side sees
			// clockwise, so Direct3D's default counter-clockwise culling keeps them.
			m_NumIndices = 6 * (uverts - 1) * (vverts - 1);
			// Indices are 16-bit, so the grid can hold at most 32767 vertices.
			short[] indices = new short[m_NumIndices];
			int n = 0;
			for (int j = 0; j < vverts - 1; j++)
				for (int i = 0; i < uverts - 1; i++)
				{
					// With uverts = 3 the first cell has a=0, b=1, c=3, d=4, which gives indices
					// 0,1,3 and 1,4,3.
					short a = (short)(j * uverts + i), b = (short)(a + 1), c = (short)(a + uverts), d = (short)(c + 1);
					indices[n++] = a; indices[n++] = b; indices[n++] = c;
					indices[n++] = b; indices[n++] = d; indices[n++] = c;
				}
			m_pIB = new IndexBuffer(typeof(short), m_NumIndices, d3dDevice, Usage.WriteOnly, Pool.Managed);
			m_pIB.SetData(indices, 0, LockFlags.None);

			// Each vertex is only a float2 declared as texture coordinate 0, so the shader has to
			// build the position from u and v.
			m_Decl = new VertexDeclaration(d3dDevice, new VertexElement[] {
				new VertexElement(0, 0, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
				VertexElement.VertexDeclarationEnd });

			// The eye sits on the +z side, where the shaders' light comes from; the far plane holds
			// the largest surface.
			m_Eye = new Vector3(0, 0, 6);
			m_Look = Matrix.LookAtLH(m_Eye, new Vector3(0, 0, 0), new Vector3(0, 1, 0));
			// The aspect ratio is taken from the control's size at the time of this call.
			m_Proj = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)Width / Height, 0.1f, 100f);
			m_qRot = Quaternion.Identity;
		}

        private void InvalidateDeviceObjects(object sender, EventArgs e)
        {
            // Runs when the device is disposed, releasing the shader that was created on it.
            if( m_Shader != null )
                m_Shader.Dispose();
        }

        public void ShaderRender(object sender, EventArgs eArgs)
        {
            // Draws nothing until both a constants handler and a compiled shader exist.
            if (OnSetConsts != null && m_Shader != null)
            {
                Device device = d3dDevice;

                Matrix rotation = Matrix.RotationQuaternion(m_qRot);
                // Row-vector order: the model is rotated first, then viewed, then projected.
                Matrix mat = rotation * m_Look * m_Proj;
                // After the transpose, Row4(1, mat) holds the first column of the combined matrix.
                mat.Transpose(mat);

                // The inverse rotation carries the fixed eye into model space, so from the model's
                // side the eye appears to turn the opposite way.
                rotation.Invert();
                Vector3 transformedEye = m_Eye;
                transformedEye.TransformCoordinate(rotation);

                OnSetConsts(device, mat, transformedEye);

                // Clears the target to white and the depth buffer to 1.
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, 0xffffff, 1.0f, 0);

                device.BeginScene();
                device.VertexDeclaration = m_Decl;
                device.VertexShader = m_Shader;
                device.SetStreamSource(0, m_pVB, 0, Microsoft.DirectX.DXHelp.GetTypeSize(typeof(Vector2)));
                device.Indices       = m_pIB;
                // For the default 15 by 15 grid this is 14*14*6 = 1176 indices, which gives 392
                // triangles.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_NumVertices, 0, (m_NumIndices / 3));
                device.EndScene();
                device.Present();
            }
        }
        
        /// <summary>
        /// Maps a pixel to [-1, 1] on each axis with y pointing up. A point inside the unit circle
        /// is lifted onto the hemisphere z = sqrt(1 - x² - y²), and one outside is pulled onto the
        /// rim with z = 0. The centre of the control gives (0, 0, 1).
        /// </summary>
        private Vector3 MouseToVector(int sx, int sy)
        {
            float r = 1.0f;
            float x = (sx - Width / 2) / (r * Width / 2.0f);
            float y = -(sy - Height / 2) / (r * Height / 2.0f);
            float z = 0.0f;
            float mag = x * x + y * y;

            if (mag > 1.0f) 
            {
                float scale = 1.0f / (float)Math.Sqrt(mag);
                x *= scale;
                y *= scale;
            }
            else
                z = (float)Math.Sqrt(1 - mag);




            return new Vector3(x, y, z);
        }

        /// <summary>
        /// m_qRot is the total rotation built up by dragging, and m_vPrev is the trackball point of
        /// the last mouse event.
        /// </summary>
        private Quaternion m_qRot;
        private Vector3 m_vPrev;

        /// <summary>
        /// Quaternion turning unit vector vFrom onto vTo, built from the halfway vector. Opposite
        /// vectors add to zero and have none; on the trackball they lie on its rim, where z = 0,
        /// so a half turn about z takes one onto the other.
        /// </summary>
        public static Quaternion QuaternionAxisToAxis(Vector3 vFrom,Vector3 vTo)
        {
            Vector3 vSum = Vector3.Add(vFrom, vTo);
            if (Vector3.Dot(vSum, vSum) == 0) return new Quaternion(0, 0, 1, 0);
            Vector3 vHalf = Vector3.Normalize(vSum);
            Vector3 vCross = Vector3.Cross(vFrom, vHalf);
            // With vFrom = (1,0,0) and vTo = (0,1,0), vHalf is (0.707, 0.707, 0), so the result is
            // (0, 0, 0.707, 0.707), a 90° turn about z.
            return new Quaternion(vCross.X, vCross.Y, vCross.Z, Vector3.Dot(vFrom, vHalf));
        }

        private Matrix m_Look;
        private Matrix m_Proj;
        private Vector3 m_Eye;
        private void ViewCtrl_MouseDown(object sender, MouseEventArgs e)
        {
            // Capturing the mouse keeps move events arriving while the pointer is outside the
            // control, and it also marks a drag as active.
            Capture = true;
            m_vPrev = MouseToVector(e.X, e.Y);
        }

        private void ViewCtrl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (Capture == true)
            {
                Vector3 vCur = MouseToVector(e.X, e.Y);
                // Each drag step adds its small rotation onto the total, and the result is drawn
                // at once instead of waiting for a paint.
                m_qRot = m_qRot * QuaternionAxisToAxis(m_vPrev, vCur);
                m_vPrev = vCur;
                this.ShaderRender(null, null);
            }
        }

        private void ViewCtrl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Capture = false;
        }


    }
}
