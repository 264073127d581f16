/*
 * Drives a shader viewer's window by calling its protected mouse, paint and scroll handlers
 * directly. It then reads the results back from the Direct3D device's vertex shader constants,
 * from viewer fields or from a slider's child controls. The drag test checks that the four world
 * registers and the model-space eye move together, and that they stop moving once the button is
 * up. The minimise test counts OnInitD3DState raises over several paints. The slider test feeds
 * typed text and a scroll into one slider.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Dravotec.Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// Returns the four world_ registers first and eyePos fifth, so callers use Take(4) for the
        /// transform and index 4 for the eye.
        /// </summary>
        private static float[][] Handed(Device device, string shader)
        {
            return new[] { "world_1", "world_2", "world_3", "world_4", "eyePos" }
                .Select(name => Window.Uniform(device, shader, name)).ToArray();
        }

        [Fact]
        public void DraggingTurnsTheSurfaceUntilTheButtonIsReleased()
        {
            string shader = new Eggcrate().ShaderCode;
            using (Form form = Window.Open(typeof(Eggcrate)))
            {
                VShaderViewer viewer = Window.Viewer(form);
                Device device = viewer.d3dDevice;
                Window.Paint(viewer);
                float[][] before = Handed(device, shader);

                // The drag goes from the centre to a quarter of the width further right, which is
                // half way to the right edge.
                int cx = viewer.Width / 2, cy = viewer.Height / 2;
                Window.Mouse(viewer, "OnMouseDown", cx, cy);
                Window.Mouse(viewer, "OnMouseMove", cx + viewer.Width / 4, cy);
                float[][] turned = Handed(device, shader);
                Assert.NotEqual(before.Take(4), turned.Take(4));
                // From the centre half way to the right edge turns the surface 30 degrees about +y,
                // so the eye, taken into model space, turns 30 degrees the other way.
                float[] eye = before[4];
                // For example, an eye at (0, 0, -5) is expected at (2.5, 0, -4.330), with each
                // lane checked to three decimal places.
                float cos = (float)Math.Cos(Math.PI / 6), sin = 0.5f;
                Assert.Equal(eye[0] * cos - eye[2] * sin, turned[4][0], 3);
                Assert.Equal(eye[1], turned[4][1], 3);
                Assert.Equal(eye[0] * sin + eye[2] * cos, turned[4][2], 3);

                // After the button is released, a downward move followed by a paint must leave
                // every register exactly as it was when the drag ended.
                Window.Mouse(viewer, "OnMouseUp", cx + viewer.Width / 4, cy);
                Window.Mouse(viewer, "OnMouseMove", cx, cy + viewer.Height / 4);
                Window.Paint(viewer);
                Assert.Equal(turned, Handed(device, shader));
            }
        }

        [Fact]
        public void AfterMinimisingTheNextPaintResetsTheDeviceOnce()
        {
            using (Form form = Plane.MakeDemo())
            {
                VShaderViewer viewer = Window.Viewer(form);
                int inits = 0;
                viewer.OnInitD3DState += (sender, e) => inits++;
                // Minimised before it is first shown: with no window manager, Mono reads a shown
                // window's state back from the X server as Normal, and minimising alone resizes
                // nothing.
                form.WindowState = FormWindowState.Minimized;
                // Shrinking by one pixel while minimised gives the restore a size change to act
                // on, and the three paints below must then raise OnInitD3DState once rather than
                // once per paint.
                viewer.Size = new Size(viewer.Width - 1, viewer.Height);
                form.WindowState = FormWindowState.Normal;
                Window.Show(form);
                for (int i = 0; i < 3; i++)
                    Window.Paint(viewer);
                Assert.Equal(1, inits);

                // Once defRender is hooked to OnRender, two further paints must add 14 to
                // clearColor in total.
                viewer.OnRender += viewer.defRender;
                int clearColor = viewer.clearColor;
                Window.Paint(viewer);
                Window.Paint(viewer);
                Assert.Equal(clearColor + 14, viewer.clearColor);
            }
        }

        [Fact]
        public void SliderTakesTypedAndScrolledValuesInsideItsRange()
        {
            using (Form form = Window.Open(typeof(Eggcrate)))
            {
                VSlider slider = Window.Sliders(form)[0];
                int changes = 0;
                slider.OnChange += (sender, e) => changes++;

                // Converting with ToString uses the current culture's decimal separator, which
                // keeps the typed text in the form the box reads.
                Window.Box(slider).Text = (4.5f).ToString();
                Assert.Equal(4.5f, slider.RealVal);
                // The bar counts thousandths, so 4.5 sits at 4500.
                Assert.Equal(4500, Window.Bar(slider).Value);
                Assert.True(changes > 0);

                // Typed a character at a time, the box keeps each step, decimal point and all.
                string typed = "";
                foreach (char c in (0.251f).ToString())
                {
                    Window.Box(slider).Text = typed += c;
                    Assert.Equal(typed, Window.Box(slider).Text);
                }
                Assert.Equal(0.251f, slider.RealVal);

                Window.Box(slider).Text = "abc";
                Assert.Equal(0.251f, slider.RealVal);
                // Both unparsable text and 11, which the test treats as lying outside the range,
                // leave RealVal at 0.251.
                Window.Box(slider).Text = "11";
                Assert.Equal(0.251f, slider.RealVal);

                // A scroll ends with an EndScroll event once the bar holds its new value.
                changes = 0;
                // By the same thousandths scale, a bar value of 2000 must show as 2 in the box.
                Window.Bar(slider).Value = 2000;
                Window.Raise(Window.Bar(slider), "OnScroll", new ScrollEventArgs(ScrollEventType.EndScroll, 2000));
                Assert.Equal((2f).ToString(), Window.Box(slider).Text);
                Assert.True(changes > 0);
            }
        }
    }
}
