using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Xunit;

// Windows Forms under Mono wants one window at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dravotec.Tests
{
    /// <summary>Opens a program's window as its Main does and works it as a user would.</summary>
    static class Window
    {
        public static Form Make(Type program) { return (Form)program.GetMethod("MakeDemo").Invoke(null, null); }

        public static Form Show(Form form)
        {
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static Form Open(Type program) { return Show(Make(program)); }

        public static VShaderViewer Viewer(Form form) { return form.Controls.OfType<VShaderViewer>().Single(); }
        public static VSlider[] Sliders(Form form) { return form.Controls.OfType<VSlider>().ToArray(); }
        public static TextBox Box(VSlider slider) { return slider.Controls.OfType<TextBox>().Single(); }
        public static VScrollBar Bar(VSlider slider) { return slider.Controls.OfType<VScrollBar>().Single(); }

        /// <summary>Calls a control's protected On... method, as the message loop does.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        public static void Mouse(Control control, string method, int x, int y)
        {
            Raise(control, method, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public static void Paint(Control control)
        {
            using (var g = control.CreateGraphics())
                Raise(control, "OnPaint", new PaintEventArgs(g, control.ClientRectangle));
        }

        /// <summary>The register lanes that the shader header's uniform line gives a name.</summary>
        public static float[] Uniform(Device device, string shaderCode, string name)
        {
            Match m = Regex.Match(shaderCode, @"uniform:.*\b" + name + @" = c(\d+)(?:\.([xyzw]+))?");
            Assert.True(m.Success, name);
            float[] register = device.GetVertexShaderSingleConstant(int.Parse(m.Groups[1].Value), 1);
            string lanes = m.Groups[2].Success ? m.Groups[2].Value : "xyzw";
            return lanes.Select(lane => register["xyzw".IndexOf(lane)]).ToArray();
        }
    }
}
