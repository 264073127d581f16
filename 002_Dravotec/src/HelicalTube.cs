/*
 * Builds a helical tube entirely in a vertex shader. Each vertex carries only a (u, v) coordinate:
 * v becomes the angle and height along the helix, and u becomes the angle around the tube's
 * circular cross-section. The shader also derives a surface normal and lights the vertex.
 * SetConsts must load registers c0 to c12 before drawing, because the shader takes its parameters,
 * the transform rows and the eye position only from those registers.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dravotec {
public class HelicalTube : VShader {
    /// <summary>
    /// Both angles are handled the same way. expp's y output is a fractional part, so b =
    /// π·frac(0.5 − v·periods) − π/2 lies in [−π/2, π/2). There the short series give g ≈ sin b and
    /// f ≈ cos b, and doubling covers a full turn: i = f² − g² = cos 2b and o = 2gf = sin 2b. For
    /// example, v·periods = 0.25 gives b = −π/4, so i = 0 and o = −1. The u angle gives radius
    /// sweepRad + crossRad·p and height zrate·a + crossRad·2nm.
    /// </summary>
    public HelicalTube() : base(@"
        vs.1.1
        ; c0 = {1.0, 3.14159, 0.5, 1.5708}
        ; c1 = {2.0, 15.0, 12.5664, 6.28319}
        ; c2 = {1.0, 0.0, 0.3, 0.6}
        ; c3 = {0.4, 1.0, 0.0, 0.0}
        ; c4 = {0.218218, -0.872872, 0.436436, 0.0}
        ; c5 = {-0.218218, 0.872872, -0.436436, 0.0}
        ; c6 = {1.0, -0.166667, 0.00833333, -0.000198413}
        ; c7 = {1.0, -0.5, 0.0416667, -0.00138889}
        ; uniform: world_1 = c8, world_2 = c9, world_3 = c10, world_4 = c11, eyePos = c12.xyz, periods = c3.z, zrate = c3.w, sweepRad = c4.w, crossRad = c5.w
        ; varying: u = v0.x, v = v0.y
        dcl_texcoord0 v0
        mul r0.x, v0.y, c3.z                ; a = v * periods
        add r0.y, -r0.x, c0.z               ; p_0 = -a + c_0.z
        expp r1, r0.y                       ; p_1 = expp p_0
        mad r0.y, c0.y, r1.y, -c0.w         ; b = c_0.y * p_1.y - c_0.w
        mul r0.z, r0.y, r0.y                ; c = b * b
        mul r0.w, r0.z, r0.z                ; d = c * c
        mul r1.w, r0.w, r0.z                ; e.w = d * c
        mov r1.x, c0.x                      ; e.x = c_0.x
        mov r1.yz, r0.xzw                   ; e.y = c, e.z = d
        mul r2, r0.y, r1                    ; p_1 = b.xxxx * e
        dp4 r0.z, c6, r2                    ; g = c_6 <.> p_1
        dp4 r0.w, c7, r1                    ; f = c_7 <.> e
        add r2.x, v0.x, c0.z                ; p_0 = u + c_0.z
        expp r2, r2.x                       ; p_1 = expp p_0
        mad r2.x, c0.y, r2.y, -c0.w         ; h = c_0.y * p_1.y - c_0.w
        mul r2.y, r0.w, r0.w                ; p_2 = f * f
        mad r2.y, -r0.z, r0.z, r2.y         ; i = -g * g + p_2
        mul r2.z, r2.x, r2.x                ; j = h * h
        mul r2.w, r2.z, r2.z                ; k = j * j
        mul r3.w, r2.w, r2.z                ; l.w = k * j
        mov r3.x, c0.x                      ; l.x = c_0.x
        mov r3.yz, r2.xzw                   ; l.y = j, l.z = k
        mul r4, r2.x, r3                    ; p_1 = h.xxxx * l
        dp4 r2.z, c6, r4                    ; n = c_6 <.> p_1
        dp4 r2.w, c7, r3                    ; m = c_7 <.> l
        mul r4.x, c1.x, r0.z                ; p_0 = c_1.x * g
        mul r4.x, r4.x, r0.w                ; o = p_0 * f
        mul r4.y, r2.w, r2.w                ; p_2 = m * m
        mad r4.y, -r2.z, r2.z, r4.y         ; p = -n * n + p_2
        mul r4.z, c1.x, r2.z                ; p_0 = c_1.x * n
        mul r4.z, r4.z, r2.w                ; p_1 = p_0 * m
        mul r4.z, c5.w, r4.z                ; p_2 = crossRad * p_1
        mad r4.z, c3.w, r0.x, r4.z          ; q = zrate * a + p_2
        mov r4.w, c4.w                      ; p_2 = sweepRad
        mad r4.w, c5.w, r4.y, r4.w          ; r = crossRad * p + p_2
        mul r5.x, r4.w, r2.y                ; s = r * i
        mul r5.y, r4.w, r4.x                ; t = r * o
        mul r5.z, r2.z, r2.w                ; p_1 = n * m
        mul r5.z, -c1.z, r5.z               ; x = -c_1.z * p_1
        mov r6.z, c1.w                      ; p_1.z = c_1.w
        mov r6.xy, r5.z                     ; p_1.x = x, p_1.y = x
        mov r7.xy, c5.w                     ; p_0.x = crossRad, p_0.y = crossRad
        mov r7.z, r4.y                      ; p_0.z = p
        mul r6.xyz, r7.xyz, r6.xyz          ; p_1 = p_0 * p_1
        mov r7.z, c5.w                      ; p_0.z = crossRad
        mov r7.x, r2.y                      ; p_0.x = i
        mov r7.y, r4.x                      ; p_0.y = o
        mul r6.xyz, r7.xyz, r6.xyz          ; y = p_0 * p_1
        dp3 r5.z, r6.xyz, r6.xyz            ; p_0 = y <.> y
        rsq r5.z, r5.z                      ; p_0 = rsq p_0
        mul r6.xyz, r5.z, r6.xyz            ; aa = p_0.xxx * y
        mul r5.z, r0.z, r0.w                ; p_0 = g * f
        mul r5.z, r5.z, c3.z                ; p_1 = p_0 * periods
        mul r5.z, -c1.z, r5.z               ; p_1 = -c_1.z * p_1
        mul r7.x, -r4.w, r5.z               ; w.x = -r * p_1
        mov r5.z, c3.z                      ; p_1 = periods
        mul r5.z, -c1.w, r5.z               ; p_1 = -c_1.w * p_1
        mul r5.z, r2.y, r5.z                ; p_1 = i * p_1
        mul r7.y, r4.w, r5.z                ; w.y = r * p_1
        mul r7.z, c3.w, c3.z                ; w.z = zrate * periods
        dp3 r5.z, r7.xyz, r7.xyz            ; p_0 = w <.> w
        rsq r5.z, r5.z                      ; p_0 = rsq p_0
        mul r7.xyz, r5.z, r7.xyz            ; z = p_0.xxx * w
        mul r8.xyz, r6.yzx, r7.zxy          ; p_2 = aa.yzx * z.zxy
        mad r6.xyz, -r7.yzx, r6.zxy, r8.xyz ; ba = -z.yzx * aa.zxy + p_2
        dp3 r5.z, r6.xyz, c4.xyz            ; ca = ba <.> c_4.xyz
        mov r7.z, r4.z                      ; p_1.z = q
        mov r7.xy, r5.xy                    ; p_1.x = s, p_1.y = t
        add r7.xyz, c12.xyz, -r7.xyz        ; da = eyePos - p_1
        dp3 r5.w, r7.xyz, r7.xyz            ; p_0 = da <.> da
        rsq r5.w, r5.w                      ; p_0 = rsq p_0
        mul r7.xyz, r5.w, r7.xyz            ; p_1 = p_0.xxx * da
        mul r5.w, c1.x, r5.z                ; p_0 = c_1.x * ca
        mad r8.xyz, r5.w, r6.xyz, -c4.xyz   ; p_0 = p_0.xxx * ba - c_4.xyz
        dp3 r5.w, r8.xyz, r7.xyz            ; p_1 = p_0 <.> p_1
        max r5.w, c2.y, r5.w                ; p_0 = max (c_2.y) p_1
        log r5.w, r5.w                      ; p_0 = log p_0
        mul r5.w, r5.w, c1.y                ; p_0 = p_0 * c_1.y
        exp r5.w, r5.w                      ; p_1 = exp p_0
        mov r7, c2                          ; p_2 = c_2
        mad r7, c3.xxxy, r5.z, r7.zzzx      ; p_1 = c_3.xxxy * ca.xxxx + p_2.zzzx
        mul r7, c2.xyyx, r7                 ; p_2 = c_2.xyyx * p_1
        mad oD0, c2.wwwx, r5.w, r7          ; oD0 = c_2.wwwx * p_1.xxxx + p_2
        mov r6.w, c0.x                      ; ea.w = c_0.x
        mov r6.z, r4.z                      ; ea.z = q
        mov r6.xy, r5.xy                    ; ea.x = s, ea.y = t
        dp4 oPos.x, r6, c8                  ; oPos.x = ea <.> world_1
        dp4 oPos.y, r6, c9                  ; oPos.y = ea <.> world_2
        dp4 oPos.z, r6, c10                 ; oPos.z = ea <.> world_3
        dp4 oPos.w, r6, c11                 ; oPos.w = ea <.> world_4
    ") {
    }
    public override void SetConsts(
        Device device,
        Vector4 world_1, Vector4 world_2, Vector4 world_3, Vector4 world_4,
        Vector3 eyePos,
        float[] floats
    ) {
        // The values are read by index, in the order the sliders are declared in MakeDemo, so
        // floats needs at least four entries.
        float periods = floats[0];
        float zrate = floats[1];
        float sweepRad = floats[2];
        float crossRad = floats[3];
        // 0.5 shifts the phase before expp takes the fraction, and π and π/2 map that fraction
        // onto [−π/2, π/2). c0.x = 1 also supplies the w of the output position.
        device.SetVertexShaderConstant(0, new float[] {1.0F, 3.14159F, 0.5F, 1.5708F});
        // c1.w = 2π and c1.z = 4π are the chain-rule factors used when the position is
        // differentiated by u and by v. Those two unit tangents are crossed to form the normal.
        // c1.y = 15 is the specular power, applied through log then exp after the reflection-view
        // dot is clamped at c2.y = 0, since log needs a positive input.
        device.SetVertexShaderConstant(1, new float[] {2.0F, 15.0F, 12.5664F, 6.28319F});
        // With ca as the normal's dot with the c4 direction, this register yields red = 0.4·ca +
        // 0.3 + 0.6·spec, green and blue = 0.6·spec, and alpha = ca + 1 + spec.
        device.SetVertexShaderConstant(2, new float[] {1.0F, 0.0F, 0.3F, 0.6F});
        device.SetVertexShaderConstant(3, new float[] {0.4F, 1.0F, periods, zrate});
        float c4_x = 0.218218F;
        float c4_y = -0.872872F;
        float c4_z = 0.436436F;
        // c4.xyz is a unit vector (its squared components sum to about 1), used as the light
        // direction for both the diffuse dot and the reflection. Its w slot carries sweepRad, the
        // helix radius.
        device.SetVertexShaderConstant(4, new float[] {c4_x, c4_y, c4_z, sweepRad});
        device.SetVertexShaderConstant(5, new float[] {-c4_x, -c4_y, -c4_z, crossRad});
        // These dot with b·(1, b², b⁴, b⁶) and (1, b², b⁴, b⁶) to give sine and cosine. They are
        // accurate only because b was first reduced to [−π/2, π/2).
        device.SetVertexShaderConstant(6, new float[] {1.0F, -0.166667F, 0.00833333F, -0.000198413F});
        device.SetVertexShaderConstant(7, new float[] {1.0F, -0.5F, 0.0416667F, -0.00138889F});
        // oPos is the object-space point (s, t, q, 1) dotted with these four rows, so together
        // they must form the whole transform to clip space.
        device.SetVertexShaderConstant(8, new Vector4[] {world_1});
        device.SetVertexShaderConstant(9, new Vector4[] {world_2});
        device.SetVertexShaderConstant(10, new Vector4[] {world_3});
        device.SetVertexShaderConstant(11, new Vector4[] {world_4});
        // The shader subtracts the untransformed vertex position from this to get the view
        // direction, so the eye must be given in that same object space.
        device.SetVertexShaderConstant(12, new float[] {eyePos.X, eyePos.Y, eyePos.Z, 0.0F});
    }
    /// <summary>
    /// With the default periods 5 and zrate 0.8, a v span of 0 to 1 would give five turns rising 4
    /// units.
    /// </summary>
    public static Form MakeDemo() {
        string name = "HelicalTube";
        // uverts and vverts set the grid resolution that supplies the (u, v) texcoords. More turns
        // need a finer grid to stay smooth.
        int uverts = 75;
        int vverts = 200;
        HelicalTube shader = new HelicalTube();
        VSlider[] sliders = new VSlider[] {
            new VSlider("periods", 0.0f, 10.0f, 5.0f),
            new VSlider("zrate", 0.0f, 2.0f, 0.8f),
            new VSlider("sweepRad", 0.0f, 3.0f, 0.7f),
            new VSlider("crossRad", 0.0f, 3.0f, 0.25f)
        };
        return new Demo(name, uverts, vverts, shader, sliders);
    }
    /// <summary>
    /// Windows Forms needs a single-threaded apartment; Application.Run blocks until the demo form
    /// closes.
    /// </summary>
    [STAThread]
    static void Main() { Application.Run(MakeDemo()); }
}
}
