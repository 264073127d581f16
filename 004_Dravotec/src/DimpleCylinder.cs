/*
 * Drives a vs.1.1 vertex shader that builds each vertex's position and diffuse color from its
 * texcoord (u, v) alone, and shows it in a demo window with four sliders. The constructor hands
 * the assembly text to the VShader base. SetConsts then fills registers c0 to c13, packing the
 * slider values into spare w components and c13.x beside the four world rows and the eye position.
 * MakeDemo lists the sliders in the order SetConsts reads them from floats, so the two must change
 * together.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;
using System.Windows.Forms;

namespace Dravotec {
    /// <summary>
    /// The shape comes from u and v only. The shader wraps v with the expp fraction and forms a =
    /// c0.z*frac(0.5 - v) - c0.w. It then evaluates two polynomials in a: f with the c6
    /// coefficients and e with c7. From these, r = e*e - f*f and i = 2*f*e give x and y, while
    /// height*u gives z. Only x and y are then scaled by t = max(s, 0)/squeeze + 1, where s rises
    /// inside circular patches laid on a grid in u and v and is lowered by minZ.
    /// </summary>
    public class DimpleCylinder : VShader {

        /// <summary>
        /// A patch center sits where frac((squeeze*u + spacing/2)/spacing) is 0.5. With spacing 2.5
        /// and squeeze 3, u = v = 0 gives 0.5 in both, so n = 0, s = 1 - 0.2 = 0.8 and t ≈ 1.267.
        /// Once n reaches 1, p is 0, so s is -minZ and t falls back to 1. The normal fa is the
        /// cross product of two normalized slope vectors. The highlight is the reflected vector
        /// 2*ga*fa - c4.xyz dotted with the direction to eyePos, clamped at 0 and raised to c2.z
        /// via log and exp. The vertex sent to the world rows is (0.75*w, 1).
        /// </summary>
        public DimpleCylinder() : base(@"
        vs.1.1
        ; c0 = {1.0, 0.5, 3.14159, 1.5708}
        ; c1 = {0.0, 2.0, 0.75, 6.28319}
        ; c2 = {0.6, 1.0, 15.0, 12.5664}
        ; c3 = {0.0, 1.0, 0.4, 0.1}
        ; c4 = {0.218218, -0.872872, 0.436436, 0.0}
        ; c5 = {-0.218218, 0.872872, -0.436436, 0.0}
        ; c6 = {1.0, -0.166667, 0.00833333, -0.000198413}
        ; c7 = {1.0, -0.5, 0.0416667, -0.00138889}
        ; uniform: world_1 = c8, world_2 = c9, world_3 = c10, world_4 = c11, eyePos = c12.xyz, height = c4.w, minZ = c5.w, spacing = c12.w, squeeze = c13.x
        ; varying: u = v0.x, v = v0.y
        dcl_texcoord0 v0
        add r0.x, -v0.y, c0.y               ; p_0 = -v + c_0.y
        expp r0, r0.x                       ; p_1 = expp p_0
        mad r0.x, c0.z, r0.y, -c0.w         ; a = c_0.z * p_1.y - c_0.w
        mul r0.y, r0.x, r0.x                ; b = a * a
        mul r0.z, r0.y, r0.y                ; c = b * b
        mul r1.w, r0.z, r0.y                ; d.w = c * b
        mov r1.x, c0.x                      ; d.x = c_0.x
        mov r1.yz, r0.xyz                   ; d.y = b, d.z = c
        mul r2, r0.x, r1                    ; p_1 = a.xxxx * d
        dp4 r0.y, c6, r2                    ; f = c_6 <.> p_1
        dp4 r0.z, c7, r1                    ; e = c_7 <.> d
        mov r2, c0                          ; p_1 = c_0
        mul r0.w, c12.w, r2.y               ; h = spacing * p_1.y
        mul r2.x, c1.y, r0.y                ; p_0 = c_1.y * f
        mul r2.x, r2.x, r0.z                ; i = p_0 * e
        rcp r2.y, c12.w                     ; g = rcp spacing
        mad r2.z, c13.x, v0.x, r0.w         ; p_0 = squeeze * u + h
        mul r2.z, r2.z, r2.y                ; p_0 = p_0 * g
        expp r3, r2.z                       ; j = expp p_0
        mad r2.z, c13.x, v0.y, r0.w         ; p_0 = squeeze * v + h
        mul r2.z, r2.z, r2.y                ; p_0 = p_0 * g
        expp r4, r2.z                       ; k = expp p_0
        add r2.z, r3.y, -c0.y               ; l = j.y - c_0.y
        mul r2.z, r2.z, r2.z                ; p_0 = l * l
        add r2.w, r4.y, -c0.y               ; m = k.y - c_0.y
        mul r2.w, r2.w, r2.w                ; p_1 = m * m
        add r2.z, r2.z, r2.w                ; p_1 = p_0 + p_1
        mul r2.w, c12.w, c12.w              ; p_0 = spacing * spacing
        mul r2.z, r2.w, r2.z                ; n = p_0 * p_1
        add r2.w, -r2.z, c0.x               ; o = -n + c_0.x
        slt r5.x, r2.z, c0.x                ; p = n < c_0.x
        rsq r5.y, r2.w                      ; q = rsq o
        mul r5.z, r0.y, r0.y                ; p_2 = f * f
        mad r5.z, r0.z, r0.z, -r5.z         ; r = e * e - p_2
        rcp r5.w, r5.y                      ; p_1 = rcp q
        mad r5.w, r5.x, r5.w, -c5.w         ; s = p * p_1 - minZ
        rcp r6.x, c13.x                     ; p_0 = rcp squeeze
        max r6.y, r5.w, c1.x                ; p_1 = max s (c_1.x)
        mad r6.x, r6.x, r6.y, c0.x          ; t = p_0 * p_1 + c_0.x
        mov r6.w, c4.w                      ; p_0.z = height
        mov r6.z, r2.x                      ; p_0.y = i
        mov r6.y, r5.z                      ; p_0.x = r
        mov r7.z, v0.x                      ; p_1.z = u
        mov r7.xy, r6.x                     ; p_1.x = t, p_1.y = t
        mul r6.yzw, r6.wyzw, r7.zxyz        ; w = p_0 * p_1
        mul r7.x, c1.y, r2.w                ; p_0 = c_1.y * o
        rcp r7.x, r7.x                      ; y = rcp p_0
        slt r7.y, c1.x, r5.w                ; x = c_1.x < s
        mov r9, c0                          ; p_2 = c_0
        mad r7.z, r4.y, c1.y, -r9.x         ; p_1 = k.y * c_1.y - p_2.x
        mul r7.z, c12.w, r7.z               ; p_0 = spacing * p_1
        mul r7.z, r7.z, r5.y                ; p_0 = p_0 * q
        mul r7.z, r7.z, r7.x                ; p_0 = p_0 * y
        mul r7.z, r7.z, r2.w                ; p_1 = p_0 * o
        mul r7.z, r5.x, r7.z                ; p_1 = p * p_1
        mul r7.z, r7.y, r7.z                ; z = x * p_1
        mul r7.w, r0.y, r0.z                ; p_1 = f * e
        mul r7.w, c2.w, r7.w                ; p_1 = c_2.w * p_1
        mul r8.w, r5.z, r7.z                ; p_2 = r * z
        mad r7.w, r6.x, r7.w, -r8.w         ; p_1 = t * p_1 - p_2
        mul r8.x, c1.z, r7.w                ; aa.x = c_1.z * p_1
        mul r7.w, r5.z, -c1.w               ; p_1 = r * -c_1.w
        mul r8.w, r2.x, r7.z                ; p_2 = i * z
        mad r7.w, r6.x, r7.w, -r8.w         ; p_1 = t * p_1 - p_2
        mul r8.y, c1.z, r7.w                ; aa.y = c_1.z * p_1
        mov r8.z, c1.x                      ; aa.z = c_1.x
        dp3 r7.z, r8.xyz, r8.xyz            ; p_0 = aa <.> aa
        rsq r7.z, r7.z                      ; p_0 = rsq p_0
        mul r8.xyz, r7.z, r8.xyz            ; da = p_0.xxx * aa
        mov r10, c0                         ; p_2 = c_0
        mad r7.z, r3.y, c1.y, -r10.x        ; p_1 = j.y * c_1.y - p_2.x
        mul r7.z, c12.w, r7.z               ; p_0 = spacing * p_1
        mul r7.z, r7.z, r5.y                ; p_0 = p_0 * q
        mul r7.z, r7.z, r7.x                ; p_0 = p_0 * y
        mul r7.z, r7.z, r2.w                ; p_1 = p_0 * o
        mul r7.z, r5.x, r7.z                ; p_1 = p * p_1
        mul r7.z, r7.y, r7.z                ; ba = x * p_1
        mul r9.x, r5.z, r7.z                ; p_1.x = r * ba
        mul r9.y, r2.x, r7.z                ; p_1.y = i * ba
        mov r9.z, c4.w                      ; p_1.z = height
        mov r10.z, c1.z                     ; p_0.z = c_1.z
        mov r10.xy, -c1.z                   ; p_0.x = -c_1.z, p_0.y = -c_1.z
        mul r9.xyz, r10.xyz, r9.xyz         ; ca = p_0 * p_1
        dp3 r7.z, r9.xyz, r9.xyz            ; p_0 = ca <.> ca
        rsq r7.z, r7.z                      ; p_0 = rsq p_0
        mul r9.xyz, r7.z, r9.xyz            ; ea = p_0.xxx * ca
        mul r10.xyz, r8.yzx, r9.zxy         ; p_2 = da.yzx * ea.zxy
        mad r7.xyz, r9.yzx, r8.zxy, -r10.xyz; fa = ea.yzx * da.zxy - p_2
        dp3 r7.w, r7.xyz, c4.xyz            ; ga = fa <.> c_4.xyz
        mov r8.xyz, c12.xyz                 ; p_2 = eyePos
        mad r8.xyz, -c1.z, r6.yzw, r8.xyz   ; ha = -c_1.zzz * w + p_2
        dp3 r8.w, r8.xyz, r8.xyz            ; p_0 = ha <.> ha
        rsq r8.w, r8.w                      ; p_0 = rsq p_0
        mul r8.xyz, r8.w, r8.xyz            ; p_1 = p_0.xxx * ha
        mul r8.w, c1.y, r7.w                ; p_0 = c_1.y * ga
        mad r9.xyz, r8.w, r7.xyz, -c4.xyz   ; p_0 = p_0.xxx * fa - c_4.xyz
        dp3 r8.x, r9.xyz, r8.xyz            ; p_1 = p_0 <.> p_1
        max r8.x, c1.x, r8.x                ; p_0 = max (c_1.x) p_1
        log r8.x, r8.x                      ; p_0 = log p_0
        mul r8.x, r8.x, c2.z                ; p_0 = p_0 * c_2.z
        exp r8.x, r8.x                      ; p_1 = exp p_0
        mul r8, c2.xxxy, r8.x               ; p_2 = c_2.xxxy * p_1.xxxx
        mad r9, c3.zzzy, r7.w, c3.wwwy      ; p_1 = c_3.zzzy * ga.xxxx + c_3.wwwy
        mad oD0, c3.xyxy, r9, r8            ; oD0 = c_3.xyxy * p_1 + p_2
        mul r8.xyz, c1.z, r6.yzw            ; ia = c_1.zzz * w
        mov r7.w, c0.x                      ; ja.w = c_0.x
        mov r7.xyz, r8.xyz                  ; ja.x = ia.x, ja.y = ia.y, ja.z = ia.z
        dp4 oPos.x, r7, c8                  ; oPos.x = ja <.> world_1
        dp4 oPos.y, r7, c9                  ; oPos.y = ja <.> world_2
        dp4 oPos.z, r7, c10                 ; oPos.z = ja <.> world_3
        dp4 oPos.w, r7, c11                 ; oPos.w = ja <.> world_4
    ") {}

        /// <summary>
        /// Uploads every register the shader reads on each call. The four world vectors reach oPos
        /// only through dp4 products with the homogeneous point, so they must be the rows of the
        /// whole transform the output position needs.
        /// </summary>
        public override void SetConsts(Device device, 
                                       Vector4 world_1, 
                                       Vector4 world_2, 
                                       Vector4 world_3, 
                                       Vector4 world_4, 
                                       Vector3 eyePos,
                                       float[] floats) {
            // floats holds the slider values in MakeDemo's order (height, minZ, spacing, squeeze)
            // and needs at least four entries.
            float height = floats[0];
            float minZ = floats[1];
            // The shader takes the reciprocals of spacing and squeeze, so at their sliders' minimum
            // of 0 they are handed the sliders' smallest step, 0.001.
            float spacing = Math.Max(floats[2], 0.001f);
            float squeeze = Math.Max(floats[3], 0.001f);
            // The fixed registers c0 to c3, c6 and c7 must match the values listed in the shader's
            // comment header, because the shader reads those numbers only from here.
            device.SetVertexShaderConstant(0, new float[]{1.0f, 0.5f, 3.14159f, 1.5708f});
            device.SetVertexShaderConstant(1, new float[]{0.0f, 2.0f, 0.75f, 6.28319f});
            device.SetVertexShaderConstant(2, new float[]{0.6f, 1.0f, 15.0f, 12.5664f});
            device.SetVertexShaderConstant(3, new float[]{0.0f, 1.0f, 0.4f, 0.1f});
            // height and minZ ride in the w components. c4.xyz also enters the lighting as a unit
            // vector (its squares sum to 1), and the reflection formula relies on that length.
            device.SetVertexShaderConstant(4, new float[]{0.218218f, -0.872872f, 0.436436f, height});
            device.SetVertexShaderConstant(5, new float[]{-0.218218f, 0.872872f, -0.436436f, minZ});
            device.SetVertexShaderConstant(6, new float[]{1.0f, -0.166667f, 0.00833333f, -0.000198413f});
            device.SetVertexShaderConstant(7, new float[]{1.0f, -0.5f, 0.0416667f, -0.00138889f});
            // Each row gets its own register because oPos.x to oPos.w are four separate dp4
            // products against c8 to c11.
            device.SetVertexShaderConstant(8, new Vector4[]{world_1});
            device.SetVertexShaderConstant(9, new Vector4[]{world_2});
            device.SetVertexShaderConstant(10, new Vector4[]{world_3});
            device.SetVertexShaderConstant(11, new Vector4[]{world_4});
            // spacing shares c12 as its w component. The shader uses it for the half-step offset
            // spacing/2, its reciprocal, and the spacing² factor in n. A smaller spacing therefore
            // gives more, smaller patches per unit of squeeze*u.
            device.SetVertexShaderConstant(12, new float[]{eyePos.X, eyePos.Y, eyePos.Z, spacing});
            device.SetVertexShaderConstant(13, new float[]{squeeze, 0, 0, 0});
        }

        /// <summary>
        /// Pairs a new shader with four sliders and passes them, the title and a 125 by 125 size to
        /// Demo.
        /// </summary>
        public static Form MakeDemo() {
            string title = "DimpleCylinder";
            int width = 125, height = 125;
            DimpleCylinder vShader = new DimpleCylinder();
            // This order sets the floats indices SetConsts reads: 0 height, 1 minZ, 2 spacing, 3
            // squeeze. spacing and squeeze both start their range at 0, which is why SetConsts
            // raises them to 0.001.
            VSlider[] vSliders = new VSlider[]
                { new VSlider("height", 0.0f, 10.0f, 3.0f),
                  new VSlider("minZ", 0.0f, 1.0f, 0.2f),
                  new VSlider("spacing", 0.0f, 5.0f, 2.5f),
                  new VSlider("squeeze", 0.0f, 15.0f, 3.0f) };
            return new Demo(title, width, height, vShader, vSliders);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs
        /// Application.Run's message loop.
        /// </summary>
        [STAThread]
        static void Main() => Application.Run(MakeDemo());
    }
}
