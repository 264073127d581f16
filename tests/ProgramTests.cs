/*
 * Opens each demo program's form the way its Main does and checks what reaches the vertex shader
 * through the stub Device, which keeps the constant registers and buffers it is handed. The main
 * theory first checks the form's width, title and slider labels, ranges and start values. It then
 * types a value into each slider's box and reads the register that the shader header's uniform
 * line names for that slider. Finally it checks the world_1..world_4 rows and eyePos as a camera,
 * and the vertex and index buffers as a grid. The second theory sets spacing and squeeze to zero
 * and checks the register can still be inverted.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;
using N = System.Numerics;

namespace Dravotec.Tests
{
    /// <summary>Each program as its Main starts it; the rows are ../shared/JOBS.md's table.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Each row gives the program, its grid's u and v vertex counts, and its sliders as "label
        /// min max start" groups split by semicolons; "frequency 0 10 3" is a frequency slider from
        /// 0 to 10 starting at 3, and an empty string means no sliders.
        /// </summary>
        [Theory]
        [InlineData(typeof(Eggcrate), 125, 125, "frequency 0 10 3; magnitude 0 1 0.2")]
        [InlineData(typeof(HelicalTube), 75, 200, "periods 0 10 5; zrate 0 2 0.8; sweepRad 0 3 0.7; crossRad 0 3 0.25")]
        [InlineData(typeof(DimpleCylinder), 125, 125, "height 0 10 3; minZ 0 1 0.2; spacing 0 5 2.5; squeeze 0 15 3")]
        [InlineData(typeof(Plane), 125, 125, "")]
        [InlineData(typeof(Anisotropic), 125, 125, "ambient 0 1 0.1; diffuse 0 1 0.3; specular 0 1 0.6; power 0 100 15")]
        [InlineData(typeof(DimpleCutoff), 125, 125, "minZ 0 1 0")]
        [InlineData(typeof(RippleTextured), 125, 125, "frequency 0 10 1.5; magnitude 0 1 0.1; phase -0.5 0.5 0")]
        [InlineData(typeof(Dimple), 125, 125, "")]
        [InlineData(typeof(EggcrateCylinder), 125, 125, "frequency 0 8 3; magnitude 0 1 0.15; height 0 10 3")]
        [InlineData(typeof(RippleH), 125, 125, "frequency 0 10 5; magnitude 0 1 0.1")]
        [InlineData(typeof(RippleHTextured), 125, 125, "frequency 0 10 5; magnitude 0 1 0.1")]
        [InlineData(typeof(Torus), 125, 125, "sweepRad 0 3 1.5; crossRad 0 3 0.5; sweepFrac 0 1 1; crossFrac 0 1 1")]
        [InlineData(typeof(PlaneTwist), 125, 125, "twistRate 0 10 5")]
        [InlineData(typeof(DimpledCylinder), 125, 125, "spacing 0 5 2.5; squeeze 0 15 3")]
        [InlineData(typeof(DimpleTiled), 125, 125, "minZ 0 1 0.2; spacing 0 5 2.5; squeeze 0 15 3")]
        [InlineData(typeof(TorusTextured), 125, 125, "sweepRad 0 3 1.2; crossRad 0 3 1; sweepFrac 0 1 1; crossFrac 0 1 1; circulate 0 2 0")]
        public void OpensDrawsItsGridAndHandsTheSlidersToTheShader(Type program, int uverts, int vverts, string sliderSpec)
        {
            string shader = ((VShader)Activator.CreateInstance(program)).ShaderCode;
            // Empty groups are dropped, so spec.Length is the slider count and each entry holds
            // four tokens; Plane's "" gives zero rows.
            string[][] spec = sliderSpec.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            // Make builds the form without showing it, so the width is read before Show lays it
            // out; Eggcrate's two sliders give 2 * 80 + 700 = 860.
            using (Form form = Window.Make(program))
            {
                // Demo's own layout; Mono scales the widths to its default font once the form loads.
                Assert.Equal(80 * spec.Length + 700, form.ClientSize.Width);
                Window.Show(form);
                Assert.Equal(program.Name, form.Text);

                VSlider[] sliders = Window.Sliders(form);
                // Labels must appear in the same order as the spec, since index i ties a slider to
                // spec[i] below.
                Assert.Equal(spec.Select(s => s[0]), sliders.Select(s => s.Label));
                // Mono's scroll bar, once laid out, holds at most Maximum - LargeChange + 1.
                Assert.Equal(spec.Select((s, i) => Number(s[1]) + " " + Number(s[2]) + " "
                                 + Math.Min(Number(s[3]), (Window.Bar(sliders[i]).Maximum - Window.Bar(sliders[i]).LargeChange + 1) / 1000f)),
                             sliders.Select(s => s.RealMin + " " + s.RealMax + " " + s.RealVal));

                VShaderViewer viewer = Window.Viewer(form);
                Device device = viewer.d3dDevice;
                // One paint comes before any slider is touched; the camera and grid checks after
                // the loop read the device with no further paint.
                Window.Paint(viewer);
                for (int i = 0; i < sliders.Length; i++)
                {
                    // A quarter of the way along the range: frequency 0..10 gives 2.5, and phase
                    // -0.5..0.5 gives -0.25.
                    float value = sliders[i].RealMin + (sliders[i].RealMax - sliders[i].RealMin) / 4;
                    Window.Box(sliders[i]).Text = value.ToString();
                    // Setting the box's text must carry the value through to the slider's register
                    // lane, compared to three decimal places.
                    Assert.Equal(value, Window.Uniform(device, shader, spec[i][0])[0], 3);
                }

                // Clip applies these four rows to the column (x, y, z, 1), so each row gives one
                // clip coordinate.
                float[][] rows = Enumerable.Range(1, 4).Select(r => Window.Uniform(device, shader, "world_" + r)).ToArray();
                float[] eye = Window.Uniform(device, shader, "eyePos");
                CheckCamera(rows, new N.Vector3(eye[0], eye[1], eye[2]));
                CheckGrid(device, rows, uverts, vverts);
            }
        }

        [Theory]
        [InlineData(typeof(DimpleCylinder))]
        [InlineData(typeof(DimpledCylinder))]
        [InlineData(typeof(DimpleTiled))]
        public void SpacingAndSqueezeAtZeroReachTheShaderAsNumbersItCanTakeTheReciprocalOf(Type program)
        {
            // Only these programs have spacing and squeeze sliders; the filter below picks out
            // those two.
            string shader = ((VShader)Activator.CreateInstance(program)).ShaderCode;
            using (Form form = Window.Open(program))
            {
                Device device = Window.Viewer(form).d3dDevice;
                foreach (VSlider slider in Window.Sliders(form).Where(s => s.Label == "spacing" || s.Label == "squeeze"))
                {
                    Window.Box(slider).Text = "0";
                    Assert.Equal(0f, slider.RealVal);
                    // 1 / 0f is infinity in C#, so this passes only if the register is nonzero
                    // even though the slider reads 0.
                    Assert.False(float.IsInfinity(1 / Window.Uniform(device, shader, slider.Label)[0]), slider.Label);
                }
            }
        }

        /// <summary>
        /// Invariant culture so the spec's "0.2" parses the same whatever the machine's locale.
        /// </summary>
        private static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        private static float[] Clip(float[][] rows, N.Vector3 p)
        {
            // The dot product of a row with (p.X, p.Y, p.Z, 1), giving clip x, y, z and w in turn.
            return rows.Select(r => r[0] * p.X + r[1] * p.Y + r[2] * p.Z + r[3]).ToArray();
        }

        /// <summary>
        /// The rows are the transposed look * projection of an eye on the +z side looking at the
        /// origin with +y up, through a quarter-pi field of view on the square viewer.
        /// </summary>
        private static void CheckCamera(float[][] rows, N.Vector3 eye)
        {
            Assert.True(eye.Z > 0);
            // The look direction runs from the eye to the origin, so z = -eye normalized, matching
            // LookAtLH with at at the origin and up along +y.
            N.Vector3 z = N.Vector3.Normalize(-eye);
            N.Vector3 x = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, z));
            N.Vector3 y = N.Vector3.Cross(z, x);
            // A quarter-pi field of view has half angle pi/8, so scale is about 2.414; on a square
            // viewer the aspect ratio is 1 and x and y scale alike.
            float scale = 1 / (float)Math.Tan(Math.PI / 8);
            // The origin and the three unit points test every row of the matrix, the w column
            // included.
            foreach (N.Vector3 p in new[] { N.Vector3.Zero, N.Vector3.UnitX, N.Vector3.UnitY, N.Vector3.UnitZ })
            {
                float[] clip = Clip(rows, p);
                Assert.Equal(scale * N.Vector3.Dot(p - eye, x), clip[0], 3);
                Assert.Equal(scale * N.Vector3.Dot(p - eye, y), clip[1], 3);
                // Clip w is the view-space depth because the projection's M34 is 1.
                Assert.Equal(N.Vector3.Dot(p - eye, z), clip[3], 3);
                // z / w within 0..1 puts the point between the near and far planes.
                Assert.InRange(clip[2] / clip[3], 0f, 1f);
            }
        }

        /// <summary>
        /// uverts x vverts (u, v) vertices, each running evenly from -0.5 to 0.5, and two
        /// triangles a cell that the eye sees clockwise, so counter-clockwise culling keeps them.
        /// </summary>
        private static void CheckGrid(Device device, float[][] rows, int uverts, int vverts)
        {
            int offset, stride;
            // Stream 0 is read back as Vector2 (u, v) pairs; a stride of 8 bytes is their two
            // floats.
            Vector2[] verts = (Vector2[])device.GetStreamSource(0, out offset, out stride)
                .Lock(0, typeof(Vector2), LockFlags.ReadOnly, uverts * vverts);
            Assert.Equal(8, stride);
            Assert.Equal(uverts * vverts, verts.Length);
            CheckEven(verts.Select(v => v.X), uverts);
            CheckEven(verts.Select(v => v.Y), vverts);

            // Six indices per cell make two triangles; a 125 x 125 grid has 124 * 124 cells and
            // 92256 indices.
            short[] indices = (short[])device.Indices.Lock(0, typeof(short), LockFlags.ReadOnly, 6 * (uverts - 1) * (vverts - 1));
            Assert.Equal(6 * (uverts - 1) * (vverts - 1), indices.Length);
            for (int t = 0; t < indices.Length; t += 3)
            {
                // Each corner is placed at z = 0, projected, then divided by w to give screen x
                // and y.
                float[][] s = new[] { indices[t], indices[t + 1], indices[t + 2] }
                    .Select(i => Clip(rows, new N.Vector3(verts[i].X, verts[i].Y, 0)))
                    .Select(c => new[] { c[0] / c[3], c[1] / c[3] }).ToArray();
                // The 2D cross product of the two edges is negative when the corners run clockwise
                // with y up: (0,0), (0,1), (1,0) gives 0 * 0 - 1 * 1 = -1.
                Assert.True((s[1][0] - s[0][0]) * (s[2][1] - s[0][1]) - (s[1][1] - s[0][1]) * (s[2][0] - s[0][0]) < 0);
            }
        }

        private static void CheckEven(System.Collections.Generic.IEnumerable<float> values, int count)
        {
            // The distinct sorted values must be count evenly spaced steps from -0.5 to 0.5; count
            // 5 gives -0.5, -0.25, 0, 0.25 and 0.5, checked to four decimals.
            float[] distinct = values.Distinct().OrderBy(v => v).ToArray();
            Assert.Equal(count, distinct.Length);
            for (int i = 0; i < count; i++)
                Assert.Equal(-0.5f + (float)i / (count - 1), distinct[i], 4);
        }
    }
}
