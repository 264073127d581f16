/*
 * Builds a vs.1.1 vertex shader and opens it in a demo window with two sliders. The shader turns
 * each vertex's two texture coordinates into a position on a cylinder-like surface with round
 * bumps, plus a lit vertex color. SetConsts fills constant registers c0–c14 for the assembly to
 * read: fixed numbers in c0–c9, the two slider values in c3.w and c5.z, the four world rows in
 * c10–c13 and the eye position in c14. The constructor hands the shader text to the base class,
 * and Main runs the form that MakeDemo builds.
 */
using System;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dravotec {
	public class DimpledCylinder : VShader {
		/// <summary>
		/// Reads floats[0] and floats[1], so the array needs at least two entries. Each world_n
		/// vector is dotted with the homogeneous position (s, 1) to give one component of oPos, so
		/// the four vectors are the rows of the matrix, not its columns.
		/// </summary>
		public override void SetConsts(Device device, Vector4 world_1, Vector4 world_2, Vector4 world_3, Vector4 world_4, Vector3 eyePos, float[] floats) {
			// Range matches the "spacing" slider but for 0, which is handed as the slider's smallest
			// step, since the shader takes the reciprocal; the shader reads this value from c3.w.
			float spacing = Math.Max(floats[0], 0.001f); // between 0.001 and 5
			// Range matches the "squeeze" slider, 0 lifted in the same way; the shader reads this
			// value from c5.z.
			float squeeze = Math.Max(floats[1], 0.001f); // between 0.001 and 15
			
			// c0–c9 must keep the values listed in the shader's ; header, because the assembly
			// uses them as literals. For example, with a = c0.z·frac(0.5 − v) − c0.w, the vertex v
			// = 0 gives frac 0.5 and a = 3.14159·0.5 − 1.5708 = 0.
			device.SetVertexShaderConstant(0, new float[]{1.0f, 0.5f, 3.14159f, 1.5708f});
			device.SetVertexShaderConstant(1, new float[]{2.0f, 0.75f, 3.75f, 3.0f});
			device.SetVertexShaderConstant(2, new float[]{0.0f, 9.0f, 6.28319f, 4.5f});
			// Only w differs from the header's c3 line. The shader takes rcp c3.w to get e, so the
			// default spacing of 2.5 gives e = 0.4. Spacing² then scales the bump test m =
			// spacing²·(k² + l²).
			device.SetVertexShaderConstant(3, new float[]{15.0f, 12.5664f, 18.0f, spacing});
			device.SetVertexShaderConstant(4, new float[]{0.4f, 1.0f, 0.3f, 0.6f});
			// The shader takes rcp c5.z to scale the bump height, and c5.xyxy = (0,1,0,1) masks
			// the diffuse term. Tracing oD0 with diffuse ea and specular s15 gives (0.6·s15,
			// 0.6·s15 + 0.4·ea + 0.3, 0.6·s15, s15 + ea + 1): green diffuse plus grey specular.
			device.SetVertexShaderConstant(5, new float[]{0.0f, 1.0f, squeeze, 0.0f});
			// c6 has unit length (0.0476 + 0.762 + 0.190 ≈ 1). The normal da is dotted with it to
			// get ea. The reflection 2·ea·da − c6 is then compared with the normalized direction
			// to the eye. That result is clamped at 0 and raised to the 15th power through log,
			// multiply by c3.x, exp.
			device.SetVertexShaderConstant(6, new float[]{0.218218f, -0.872872f, 0.436436f, 0.0f});
			device.SetVertexShaderConstant(7, new float[]{-0.218218f, 0.872872f, -0.436436f, 0.0f});
			// c8 is dotted with (a, a³, a⁵, a⁷) to give h, and c9 with (1, a², a⁴, a⁶) to give g.
			// At a = 0, h = 0 and g = 1, so q = g² − h² = 1 and 2hg = 0. That places the point at
			// s = (0.75·r, 0, 3.75·u).
			device.SetVertexShaderConstant(8, new float[]{1.0f, -0.166667f, 0.00833333f, -0.000198413f});
			device.SetVertexShaderConstant(9, new float[]{1.0f, -0.5f, 0.0416667f, -0.00138889f});

			// These rows multiply the untransformed point (s, 1). Nothing else in the shader uses
			// them, so lighting is computed before this transform.
			device.SetVertexShaderConstant(10, new Vector4[]{world_1});
			device.SetVertexShaderConstant(11, new Vector4[]{world_2});
			device.SetVertexShaderConstant(12, new Vector4[]{world_3});
			device.SetVertexShaderConstant(13, new Vector4[]{world_4});
			// The shader subtracts the untransformed position s from c14.xyz, so eyePos must be in
			// the same space as s, before the c10–c13 rows are applied. The w component is never
			// read.
			device.SetVertexShaderConstant(14, new float[]{eyePos.X, eyePos.Y, eyePos.Z, 0.0f});
		}

		/// <summary>
		/// The shader declares only texcoord0, so each vertex needs u in v0.x and v in v0.y. The
		/// radius factor is r = 1 + 3·o·sqrt(1 − m)/squeeze, where o is 1 only when m &lt; 1. At a
		/// bump centre (k = l = 0) with squeeze 3, r = 2; outside bumps r = 1.
		/// </summary>
		public DimpledCylinder() : base(@"
        vs.1.1
        ; c0 = {1.0, 0.5, 3.14159, 1.5708}
        ; c1 = {2.0, 0.75, 3.75, 3.0}
        ; c2 = {0.0, 9.0, 6.28319, 4.5}
        ; c3 = {15.0, 12.5664, 18.0, 0.0}
        ; c4 = {0.4, 1.0, 0.3, 0.6}
        ; c5 = {0.0, 1.0, 0.0, 0.0}
        ; c6 = {0.218218, -0.872872, 0.436436, 0.0}
        ; c7 = {-0.218218, 0.872872, -0.436436, 0.0}
        ; c8 = {1.0, -0.166667, 0.00833333, -0.000198413}
        ; c9 = {1.0, -0.5, 0.0416667, -0.00138889}
        ; uniform: world_1 = c10, world_2 = c11, world_3 = c12, world_4 = c13, eyePos = c14.xyz, spacing = c3.w, squeeze = c5.z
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
        mov r2, c0                          ; p_1 = c_0
        mul r0.y, c3.w, r2.y                ; f = spacing * p_1.y
        mul r2, r0.x, r1                    ; p_1 = a.xxxx * d
        dp4 r0.z, c8, r2                    ; h = c_8 <.> p_1
        rcp r0.w, c3.w                      ; e = rcp spacing
        dp4 r2.x, c9, r1                    ; g = c_9 <.> d
        mul r2.y, v0.x, c1.x                ; p_1 = u * c_1.x
        mad r2.y, c5.z, r2.y, r0.y          ; p_0 = squeeze * p_1 + f
        mul r2.y, r2.y, r0.w                ; p_0 = p_0 * e
        expp r3, r2.y                       ; i = expp p_0
        mul r2.y, v0.y, c1.w                ; p_1 = v * c_1.w
        mad r2.y, c5.z, r2.y, r0.y          ; p_0 = squeeze * p_1 + f
        mul r2.y, r2.y, r0.w                ; p_0 = p_0 * e
        expp r4, r2.y                       ; j = expp p_0
        add r2.y, r4.y, -c0.y               ; l = j.y - c_0.y
        add r2.z, r3.y, -c0.y               ; k = i.y - c_0.y
        mul r2.z, r2.z, r2.z                ; p_2 = k * k
        mad r2.y, r2.y, r2.y, r2.z          ; p_1 = l * l + p_2
        mul r2.z, c3.w, c3.w                ; p_0 = spacing * spacing
        mul r2.y, r2.z, r2.y                ; m = p_0 * p_1
        add r2.z, -r2.y, c0.x               ; n = -m + c_0.x
        slt r2.w, r2.y, c0.x                ; o = m < c_0.x
        rsq r5.x, r2.z                      ; p = rsq n
        rcp r5.y, r5.x                      ; p_1 = rcp p
        mul r5.y, r2.w, r5.y                ; p_1 = o * p_1
        rcp r5.z, c5.z                      ; p_0 = rcp squeeze
        mul r5.y, r5.z, r5.y                ; p_1 = p_0 * p_1
        mov r6, c0                          ; p_2 = c_0
        mad r5.y, c1.w, r5.y, r6.x          ; r = c_1.w * p_1 + p_2.x
        mul r5.z, r2.x, r2.x                ; p_2 = g * g
        mad r5.z, -r0.z, r0.z, r5.z         ; q = -h * h + p_2
        mul r6.x, r5.z, r5.y                ; p_1.x = q * r
        mul r5.w, c1.x, r0.z                ; p_0 = c_1.x * h
        mul r5.w, r5.w, r2.x                ; p_0 = p_0 * g
        mul r6.y, r5.w, r5.y                ; p_1.y = p_0 * r
        mov r6.z, v0.x                      ; p_1.z = u
        mov r7.xyz, c1.yyz                  ; p_0.x = c_1.y, p_0.y = c_1.y, p_0.z = c_1.z
        mul r6.xyz, r7.xyz, r6.xyz          ; s = p_0 * p_1
        mul r5.w, c1.x, r2.z                ; p_0 = c_1.x * n
        rcp r5.w, r5.w                      ; t = rcp p_0
        mul r6.w, r0.z, r2.x                ; w = h * g
        mov r8, c0                          ; p_2 = c_0
        mad r7.w, r4.y, c1.x, -r8.x         ; p_1 = j.y * c_1.x - p_2.x
        mul r7.w, c3.w, r7.w                ; p_0 = spacing * p_1
        mul r7.w, r7.w, r5.x                ; p_0 = p_0 * p
        mul r7.w, r7.w, r5.w                ; p_0 = p_0 * t
        mul r7.w, r7.w, r2.z                ; p_1 = p_0 * n
        mul r7.w, r2.w, r7.w                ; x = o * p_1
        mul r8.x, -c2.y, r7.w               ; p_1 = -c_2.y * x
        mul r8.x, r5.z, r8.x                ; p_2 = q * p_1
        mul r8.y, c3.y, r6.w                ; p_1 = c_3.y * w
        mad r8.x, r5.y, r8.y, r8.x          ; p_1 = r * p_1 + p_2
        mul r7.x, c1.y, r8.x                ; y.x = c_1.y * p_1
        mul r8.x, r6.w, r7.w                ; p_1 = w * x
        mul r8.x, -c3.z, r8.x               ; p_2 = -c_3.z * p_1
        mul r8.y, r5.z, -c2.z               ; p_1 = q * -c_2.z
        mad r8.x, r5.y, r8.y, r8.x          ; p_1 = r * p_1 + p_2
        mul r7.y, c1.y, r8.x                ; y.y = c_1.y * p_1
        mov r7.z, c2.x                      ; y.z = c_2.x
        dp3 r7.w, r7.xyz, r7.xyz            ; p_0 = y <.> y
        rsq r7.w, r7.w                      ; p_0 = rsq p_0
        mul r7.xyz, r7.w, r7.xyz            ; ba = p_0.xxx * y
        mov r9, c0                          ; p_2 = c_0
        mad r7.w, r3.y, c1.x, -r9.x         ; p_1 = i.y * c_1.x - p_2.x
        mul r7.w, c3.w, r7.w                ; p_0 = spacing * p_1
        mul r7.w, r7.w, r5.x                ; p_0 = p_0 * p
        mul r7.w, r7.w, r5.w                ; p_0 = p_0 * t
        mul r7.w, r7.w, r2.z                ; p_1 = p_0 * n
        mul r7.w, r2.w, r7.w                ; z = o * p_1
        mul r8.w, r5.z, r7.w                ; p_1 = q * z
        mul r8.x, -c2.w, r8.w               ; aa.x = -c_2.w * p_1
        mul r8.w, r6.w, r7.w                ; p_1 = w * z
        mul r8.y, -c2.y, r8.w               ; aa.y = -c_2.y * p_1
        mov r8.z, c1.z                      ; aa.z = c_1.z
        dp3 r7.w, r8.xyz, r8.xyz            ; p_0 = aa <.> aa
        rsq r7.w, r7.w                      ; p_0 = rsq p_0
        mul r8.xyz, r7.w, r8.xyz            ; ca = p_0.xxx * aa
        mul r9.xyz, r8.yzx, r7.zxy          ; p_2 = ca.yzx * ba.zxy
        mad r7.xyz, -r7.yzx, r8.zxy, r9.xyz ; da = -ba.yzx * ca.zxy + p_2
        dp3 r5.w, r7.xyz, c6.xyz            ; ea = da <.> c_6.xyz
        add r8.xyz, c14.xyz, -r6.xyz        ; fa = eyePos - s
        dp3 r6.w, r8.xyz, r8.xyz            ; p_0 = fa <.> fa
        rsq r6.w, r6.w                      ; p_0 = rsq p_0
        mul r8.xyz, r6.w, r8.xyz            ; p_1 = p_0.xxx * fa
        mul r6.w, c1.x, r5.w                ; p_0 = c_1.x * ea
        mad r9.xyz, r6.w, r7.xyz, -c6.xyz   ; p_0 = p_0.xxx * da - c_6.xyz
        dp3 r6.w, r9.xyz, r8.xyz            ; p_1 = p_0 <.> p_1
        max r6.w, c2.x, r6.w                ; p_0 = max (c_2.x) p_1
        log r6.w, r6.w                      ; p_0 = log p_0
        mul r6.w, r6.w, c3.x                ; p_0 = p_0 * c_3.x
        exp r6.w, r6.w                      ; p_1 = exp p_0
        mad r8, c4.xxxy, r5.w, c4.zzzy      ; p_1 = c_4.xxxy * ea.xxxx + c_4.zzzy
        mul r8, c5.xyxy, r8                 ; p_2 = c_5.xyxy * p_1
        mad oD0, c4.wwwy, r6.w, r8          ; oD0 = c_4.wwwy * p_1.xxxx + p_2
        mov r7.w, c0.x                      ; ga.w = c_0.x
        mov r7.xyz, r6.xyz                  ; ga.x = s.x, ga.y = s.y, ga.z = s.z
        dp4 oPos.x, r7, c10                 ; oPos.x = ga <.> world_1
        dp4 oPos.y, r7, c11                 ; oPos.y = ga <.> world_2
        dp4 oPos.z, r7, c12                 ; oPos.z = ga <.> world_3
        dp4 oPos.w, r7, c13                 ; oPos.w = ga <.> world_4
    ") {

		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			// STAThread on Main puts this thread in the single-threaded apartment that Windows
			// Forms expects before Application.Run starts the message loop.
			Application.Run(MakeDemo());
		}

		/// <summary>
		/// SetConsts reads spacing from floats[0] and squeeze from floats[1], which matches the
		/// order of the two sliders listed here. Each slider is given a low value, a high value and
		/// a third value inside that range (2.5 and 3.0).
		/// </summary>
		public static Form MakeDemo() {
			return new Demo("DimpledCylinder", 125, 125, new DimpledCylinder(), new VSlider[]{
			                                                                                 	new VSlider("spacing", 0.0f, 5.0f, 2.5f),
			                                                                                 	new VSlider("squeeze", 0.0f, 15.0f, 3.0f)
			                                                                                 });
		}
	}
}
