/*
 * Builds a vertex-shader demo that turns a flat u,v grid into a grid of round bumps and lights
 * each vertex. The shader puts a cell every spacing units along u and v, raises a spherical cap of
 * radius 1 at each cell centre and lowers it by minZ. It then builds a normal from the two
 * tangents and writes lit colour and a transformed position. SetConsts loads the constant
 * registers the shader reads. MakeDemo pairs the shader with three sliders whose values reach
 * SetConsts as floats.
 */
using System;
using System.Windows.Forms;

using D3D = Microsoft.DirectX.Direct3D;

namespace Dravotec {
    public class DimpleTiled : VShader {

        /// <summary>
        /// The shader's u pattern coordinate is squeeze*3*u. expp takes the fractional part of
        /// (that + spacing/2)/spacing, so e is the offset from the nearest cell centre as a
        /// fraction of the cell. g is the squared distance from that centre and the height is
        /// sqrt(1-g)-minZ when g&lt;1. Example with the default sliders (minZ 0.2, spacing 2.5,
        /// squeeze 3) at u=v=0: (0+1.25)/2.5 gives 0.5, so e=f=0, g=0 and k=0.8. The output z is
        /// then 0.8/3, about 0.267, while x and y are just 3u and 3v.
        /// </summary>
        public DimpleTiled() : base (@"
        vs.1.1
        ; c0 = {0.0, 1.0, 3.0, 0.5}
        ; c1 = {0.6, 1.0, 2.0, 15.0}
        ; c2 = {0.4, 1.0, 0.3, 0.0}
        ; c3 = {0.218218, 0.872872, 0.436436, 0.0}
        ; uniform: world_1 = c4, world_2 = c5, world_3 = c6, world_4 = c7, eyePos = c8.xyz, minZ = c2.w, spacing = c3.w, squeeze = c8.w
        ; varying: u = v0.x, v = v0.y
        dcl_texcoord0 v0
        mov r0, c0                          ; p_1 = c_0
        mul r0.x, c3.w, r0.w                ; b = spacing * p_1.w
        rcp r0.y, c3.w                      ; a = rcp spacing
        mul r0.z, c0.z, v0.x                ; p_1 = c_0.z * u
        mad r0.z, c8.w, r0.z, r0.x          ; p_0 = squeeze * p_1 + b
        mul r0.z, r0.z, r0.y                ; p_0 = p_0 * a
        expp r1, r0.z                       ; c = expp p_0
        mul r0.z, c0.z, v0.y                ; p_1 = c_0.z * v
        mad r0.z, c8.w, r0.z, r0.x          ; p_0 = squeeze * p_1 + b
        mul r0.z, r0.z, r0.y                ; p_0 = p_0 * a
        expp r2, r0.z                       ; d = expp p_0
        add r0.z, r2.y, -c0.w               ; f = d.y - c_0.w
        add r0.w, r1.y, -c0.w               ; e = c.y - c_0.w
        mul r0.w, r0.w, r0.w                ; p_2 = e * e
        mad r0.z, r0.z, r0.z, r0.w          ; p_1 = f * f + p_2
        mul r0.w, c3.w, c3.w                ; p_0 = spacing * spacing
        mul r0.z, r0.w, r0.z                ; g = p_0 * p_1
        add r0.w, -r0.z, c0.y               ; h = -g + c_0.y
        slt r3.x, r0.z, c0.y                ; i = g < c_0.y
        rsq r3.y, r0.w                      ; j = rsq h
        rcp r3.z, r3.y                      ; p_1 = rcp j
        mad r3.z, r3.x, r3.z, -c2.w         ; k = i * p_1 - minZ
        rcp r4.z, c8.w                      ; p_0.z = rcp squeeze
        mov r4.xy, c0.z                     ; p_0.x = c_0.z, p_0.y = c_0.z
        max r5.z, r3.z, c0.x                ; p_1.z = max k (c_0.x)
        mov r5.xy, v0.xy                    ; p_1.x = u, p_1.y = v
        mul r4.xyz, r4.xyz, r5.xyz          ; l = p_0 * p_1
        mul r3.w, c1.z, r0.w                ; p_0 = c_1.z * h
        rcp r3.w, r3.w                      ; n = rcp p_0
        slt r4.w, c0.x, r3.z                ; m = c_0.x < k
        mov r6, c0                          ; p_2 = c_0
        mad r5.z, r2.y, c1.z, -r6.y         ; p_1 = d.y * c_1.z - p_2.y
        mul r5.z, c0.z, r5.z                ; p_1 = c_0.z * p_1
        mul r5.z, c3.w, r5.z                ; p_0 = spacing * p_1
        mul r5.z, r5.z, r3.y                ; p_0 = p_0 * j
        mul r5.z, r5.z, r3.w                ; p_0 = p_0 * n
        mul r5.z, r5.z, r0.w                ; p_1 = p_0 * h
        mul r5.z, r3.x, r5.z                ; p_1 = i * p_1
        mul r5.z, -r4.w, r5.z               ; o.z = -m * p_1
        mov r5.xy, c0.xz                    ; o.x = c_0.x, o.y = c_0.z
        dp3 r5.w, r5.xyz, r5.xyz            ; p_0 = o <.> o
        rsq r5.w, r5.w                      ; p_0 = rsq p_0
        mul r5.xyz, r5.w, r5.xyz            ; q = p_0.xxx * o
        mov r7, c0                          ; p_2 = c_0
        mad r5.w, r1.y, c1.z, -r7.y         ; p_1 = c.y * c_1.z - p_2.y
        mul r5.w, c0.z, r5.w                ; p_1 = c_0.z * p_1
        mul r5.w, c3.w, r5.w                ; p_0 = spacing * p_1
        mul r5.w, r5.w, r3.y                ; p_0 = p_0 * j
        mul r5.w, r5.w, r3.w                ; p_0 = p_0 * n
        mul r5.w, r5.w, r0.w                ; p_1 = p_0 * h
        mul r5.w, r3.x, r5.w                ; p_1 = i * p_1
        mul r6.z, -r4.w, r5.w               ; p.z = -m * p_1
        mov r6.xy, c0.zx                    ; p.x = c_0.z, p.y = c_0.x
        dp3 r5.w, r6.xyz, r6.xyz            ; p_0 = p <.> p
        rsq r5.w, r5.w                      ; p_0 = rsq p_0
        mul r6.xyz, r5.w, r6.xyz            ; r = p_0.xxx * p
        mul r7.xyz, r6.yzx, r5.zxy          ; p_2 = r.yzx * q.zxy
        mad r5.xyz, -r5.yzx, r6.zxy, r7.xyz ; s = -q.yzx * r.zxy + p_2
        dp3 r3.w, r5.xyz, c3.xyz            ; t = s <.> c_3.xyz
        add r6.xyz, c8.xyz, -r4.xyz         ; w = eyePos - l
        dp3 r4.w, r6.xyz, r6.xyz            ; p_0 = w <.> w
        rsq r4.w, r4.w                      ; p_0 = rsq p_0
        mul r6.xyz, r4.w, r6.xyz            ; p_1 = p_0.xxx * w
        mul r4.w, c1.z, r3.w                ; p_0 = c_1.z * t
        mad r7.xyz, r4.w, r5.xyz, -c3.xyz   ; p_0 = p_0.xxx * s - c_3.xyz
        dp3 r4.w, r7.xyz, r6.xyz            ; p_1 = p_0 <.> p_1
        max r4.w, c0.x, r4.w                ; p_0 = max (c_0.x) p_1
        log r4.w, r4.w                      ; p_0 = log p_0
        mul r4.w, r4.w, c1.w                ; p_0 = p_0 * c_1.w
        exp r4.w, r4.w                      ; p_1 = exp p_0
        mad r6, c2.xxxy, r3.w, c2.zzzy      ; p_1 = c_2.xxxy * t.xxxx + c_2.zzzy
        mul r6, c0.xyxy, r6                 ; p_2 = c_0.xyxy * p_1
        mad oD0, c1.xxxy, r4.w, r6          ; oD0 = c_1.xxxy * p_1.xxxx + p_2
        mov r5.w, c0.y                      ; x.w = c_0.y
        mov r5.xyz, r4.xyz                  ; x.x = l.x, x.y = l.y, x.z = l.z
        dp4 oPos.x, r5, c4                  ; oPos.x = x <.> world_1
        dp4 oPos.y, r5, c5                  ; oPos.y = x <.> world_2
        dp4 oPos.z, r5, c6                  ; oPos.z = x <.> world_3
        dp4 oPos.w, r5, c7                  ; oPos.w = x <.> world_4
    ") {
        }

        /// <summary>
        /// Loads the registers in the exact layout given in the shader's header comment. It must
        /// run before vertices are drawn with this shader. The four world Vector4s are dotted in
        /// turn with (x,y,z,1), one row per output component.
        /// </summary>
        public override void SetConsts (D3D.Device device,
                                        Microsoft.DirectX.Vector4 world_1,
                                        Microsoft.DirectX.Vector4 world_2,
                                        Microsoft.DirectX.Vector4 world_3,
                                        Microsoft.DirectX.Vector4 world_4,
                                        Microsoft.DirectX.Vector3 eyePos,
                                        float[] floats) {
            // minZ is not clamped. If it is 1 or more, k is never positive, so every vertex stays
            // at z 0 and its tangents stay flat.
            float minZ = floats[0];
            // The shader takes the reciprocals of spacing and squeeze, so at their sliders' minimum
            // of 0 they are handed the sliders' smallest step, 0.001.
            float spacing = Math.Max(floats[1], 0.001f);
            float squeeze = Math.Max(floats[2], 0.001f);

            // c0.w is 0.5, which both centres the cells (spacing*0.5) and is the fraction
            // subtracted from expp's result. c0.z is 3, the scale on u and v.
            device.SetVertexShaderConstant(0, new float[4] {0, 1, 3, 0.5f});
            // c1.z is 2, used for the tangent slope and the reflection vector. c1.w is 15, the
            // exponent applied through log/exp to the clamped dot of the reflection and view
            // vectors. c1.xxx (0.6) scales that term into the colour.
            device.SetVertexShaderConstant(1, new float[4] {0.6f, 1, 2, 15});
            // c2.x and c2.z (0.4 and 0.3) map the normal·light dot t to 0.4t+0.3 in the green
            // channel only, because it is masked by c0.xyxy. The alpha channel becomes t+1 plus
            // the specular term.
            device.SetVertexShaderConstant(2, new float[4] {0.4f, 1, 0.3f, minZ});
            // c3.xyz is dotted with the normal as the light direction and is used unnormalized in
            // the reflection, so it has to stay unit length. Its three components square to a sum
            // of about 1.
            device.SetVertexShaderConstant(3, new float[4] {0.218218f, 0.872872f, 0.436436f, spacing});
            device.SetVertexShaderConstant(4, new Microsoft.DirectX.Vector4 [1] {world_1});
            device.SetVertexShaderConstant(5, new Microsoft.DirectX.Vector4 [1] {world_2});
            device.SetVertexShaderConstant(6, new Microsoft.DirectX.Vector4 [1] {world_3});
            device.SetVertexShaderConstant(7, new Microsoft.DirectX.Vector4 [1] {world_4});
            // eyePos is normalized against each vertex position for the view vector. squeeze
            // shares c8 as its w component.
            device.SetVertexShaderConstant(8, new float [4] {eyePos.X, eyePos.Y, eyePos.Z, squeeze});
        }

        public static Form MakeDemo () {
            string name = "DimpleTiled";
            int width = 125;
            int height = 125;
            VShader vShader = new DimpleTiled ();
            // minZ, spacing and squeeze appear in the same order that SetConsts reads them from
            // floats[0], floats[1] and floats[2].
            VSlider[] vSliders = new VSlider[3] {
                new VSlider ("minZ", 0, 1, 0.2f),
                new VSlider ("spacing", 0, 5, 2.5f),
                new VSlider ("squeeze", 0, 15, 3),
            };
            return new Demo (name, width, height, vShader, vSliders);
        }

        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main () {
            Application.Run (MakeDemo ());
        }
    }
}
