/*
 * Builds a window with one vertical slider per shader input down the left and a Direct3D viewer to
 * their right. Each render passes the viewer's matrix rows, the eye position and the current
 * slider values to the shader's SetConsts. Moving any slider renders the viewer again.
 */
namespace Dravotec 
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Microsoft.DirectX.Direct3D;

	public class Demo : System.Windows.Forms.Form
	{
         private VShaderViewer m_viewer;
         private VShader m_shader;
         private VSlider[] m_sliders;
         private string m_name;
		private System.ComponentModel.Container components = null;  

		/// <summary>
		/// Sliders are stored before InitializeComponent because it lays them out and creates
		/// m_viewer. ViewerInit then creates the device, which setting ShaderCode needs to compile
		/// the shader.
		/// </summary>
		public Demo(string name, int uverts, int vverts, VShader shader, params VSlider[] sliders)
		{
            
			m_name    = name;
            m_shader  = shader;
            m_sliders = sliders;
            
			InitializeComponent();
            
            m_viewer.ViewerInit(uverts, vverts);
            m_viewer.OnSetConsts += new VShaderViewer.SetConstsHandler(SetConsts);
            m_viewer.ShaderCode = m_shader.ShaderCode;
			EventHandler updater = new EventHandler(m_viewer.ShaderRender);
			foreach (VSlider s in m_sliders)
				s.OnChange += updater;
		}
		private void SetConsts(Device device, Microsoft.DirectX.Matrix mat, Microsoft.DirectX.Vector3 eye) 
		{
			float[] sliderValues = new float[m_sliders.Length];
			for(int i=0;i<m_sliders.Length;i++)
				sliderValues[i] = m_sliders[i].RealVal;
			// Values follow the order the sliders were passed in, so otherVals[k] belongs to the
			// k-th slider.
			m_shader.SetConsts(device, Row4(1, mat), Row4(2, mat), Row4(3, mat), Row4(4, mat),eye, sliderValues);
		}
		public static Microsoft.DirectX.Vector4 Row4(int i, Microsoft.DirectX.Matrix mat)
		{
			// Rows are numbered 1 to 4, and any other i gives a zero vector.
			switch(i)
			{
				case 1: return new Microsoft.DirectX.Vector4(mat.M11, mat.M12, mat.M13, mat.M14);
				case 2: return new Microsoft.DirectX.Vector4(mat.M21, mat.M22, mat.M23, mat.M24);
				case 3: return new Microsoft.DirectX.Vector4(mat.M31, mat.M32, mat.M33, mat.M34);
				case 4: return new Microsoft.DirectX.Vector4(mat.M41, mat.M42, mat.M43, mat.M44);
				default: return new Microsoft.DirectX.Vector4();
			}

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
		/// <summary>
		/// Each slider takes an 80-pixel column and the viewer follows them; with three sliders the
		/// viewer sits at x = 240 and the client area is 940 by 700.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
            System.Drawing.Size sliderSize = new System.Drawing.Size(80,    700);
			int loc = 0;
			foreach (VSlider s in m_sliders)
			{
				s.Location = new Point(loc, 0);
				s.Size     = sliderSize;
                s.Anchor = 
                    System.Windows.Forms.AnchorStyles.Top 
                    | System.Windows.Forms.AnchorStyles.Bottom 
                    | System.Windows.Forms.AnchorStyles.Left; 
				loc += 80;
			}
            m_viewer = new VShaderViewer();
            m_viewer.Location = new Point(loc, 0);
            m_viewer.Size     = new System.Drawing.Size(700,   700);
            m_viewer.Anchor = 
                System.Windows.Forms.AnchorStyles.Bottom 
                | System.Windows.Forms.AnchorStyles.Left 
                | System.Windows.Forms.AnchorStyles.Right 
                | System.Windows.Forms.AnchorStyles.Top; 

            loc += 700;
            
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(loc, 700);

			this.Controls.Add(m_viewer);
			this.Controls.AddRange(m_sliders);
			this.Name = "Demo";
			this.Text = m_name;
			this.ResumeLayout(false);
		}
	}
}
