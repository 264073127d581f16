/*
 * Bends a grid of (u, v) coordinates into a plane twisted about its x axis and lights each vertex,
 * all in a vs.1.1 vertex shader. The assembly text goes to the VShader base, and SetConsts fills
 * registers c0 to c12 in the layout the shader's header lists. MakeDemo wraps the shader in a Demo
 * form with a twistRate slider, and Main runs that form.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dravotec {
  /// <summary>
  /// The only value that changes per draw is twistRate, read from floats[0]; every other constant
  /// is fixed, apart from the row vectors and the eye position.
  /// </summary>
  public class PlaneTwist : VShader {

    /// <summary>
    /// The shader computes a = c0.x·frac(c0.y·twistRate·u + 0.5) − c0.w. f and e are polynomials in
    /// a built from c6 and c7, matching sine and cosine series terms, with g = e²−f² and h = 2fe.
    /// The vertex becomes i = (4u, v·g, v·h): at u = 0, a ≈ 0, f = 0 and e = 1, so i = (0, v, 0).
    /// The normal n is the cross product of the normalized u-derivative and the normalized (0, g,
    /// h).
    /// </summary>
    const string shader = @"
        vs.1.1
        ; c0 = {3.14159, 0.63662, 0.5, 1.5708}
        ; c1 = {2.0, 4.0, 8.0, 1.0}
        ; c2 = {0.0, 1.0, 0.6, 15.0}
        ; c3 = {0.4, 1.0, 0.3, 0.0}
        ; c4 = {0.218218, -0.872872, 0.436436, 0.0}
        ; c5 = {-0.218218, 0.872872, -0.436436, 0.0}
        ; c6 = {1.0, -0.166667, 0.00833333, -0.000198413}
        ; c7 = {1.0, -0.5, 0.0416667, -0.00138889}
        ; uniform: world_1 = c8, world_2 = c9, world_3 = c10, world_4 = c11, eyePos = c12.xyz, twistRate = c3.w
        ; varying: u = v0.x, v = v0.y
        dcl_texcoord0 v0
        mul r0.x, c3.w, v0.x                ; p_1 = twistRate * u
        mad r0.x, c0.y, r0.x, c0.z          ; p_0 = c_0.y * p_1 + c_0.z
        expp r0, r0.x                       ; p_1 = expp p_0
        mad r0.x, c0.x, r0.y, -c0.w         ; a = c_0.x * p_1.y - c_0.w
        mul r0.y, r0.x, r0.x                ; b = a * a
        mul r0.z, r0.y, r0.y                ; c = b * b
        mul r1.w, r0.z, r0.y                ; d.w = c * b
        mov r1.x, c1.w                      ; d.x = c_1.w
        mov r1.yz, r0.xyz                   ; d.y = b, d.z = c
        mul r2, r0.x, r1                    ; p_1 = a.xxxx * d
        dp4 r0.y, c6, r2                    ; f = c_6 <.> p_1
        dp4 r0.z, c7, r1                    ; e = c_7 <.> d
        mul r0.w, r0.z, r0.z                ; p_2 = e * e
        mad r0.w, -r0.y, r0.y, r0.w         ; g = -f * f + p_2
        mul r2.x, c1.x, r0.y                ; p_0 = c_1.x * f
        mul r2.x, r2.x, r0.z                ; h = p_0 * e
        mov r2.zw, v0.y                     ; p_0.y = v, p_0.z = v
        mov r2.y, c1.y                      ; p_0.x = c_1.y
        mov r3.x, v0.x                      ; p_1.x = u
        mov r3.y, r0.w                      ; p_1.y = g
        mov r3.z, r2.x                      ; p_1.z = h
        mul r2.yzw, r2.wyzw, r3.zxyz        ; i = p_0 * p_1
        mov r3.x, c2.x                      ; j.x = c_2.x
        mov r3.y, r0.w                      ; j.y = g
        mov r3.z, r2.x                      ; j.z = h
        dp3 r3.w, r3.xyz, r3.xyz            ; p_0 = j <.> j
        rsq r3.w, r3.w                      ; p_0 = rsq p_0
        mul r3.xyz, r3.w, r3.xyz            ; l = p_0.xxx * j
        mul r3.w, r0.y, r0.z                ; p_0 = f * e
        mul r3.w, r3.w, c3.w                ; p_1 = p_0 * twistRate
        mul r3.w, c1.z, r3.w                ; p_1 = c_1.z * p_1
        mul r4.y, -v0.y, r3.w               ; k.y = -v * p_1
        mov r3.w, c3.w                      ; p_1 = twistRate
        mul r3.w, c1.y, r3.w                ; p_1 = c_1.y * p_1
        mul r3.w, r0.w, r3.w                ; p_1 = g * p_1
        mul r4.z, v0.y, r3.w                ; k.z = v * p_1
        mov r4.x, c1.y                      ; k.x = c_1.y
        dp3 r3.w, r4.xyz, r4.xyz            ; p_0 = k <.> k
        rsq r3.w, r3.w                      ; p_0 = rsq p_0
        mul r4.xyz, r3.w, r4.xyz            ; m = p_0.xxx * k
        mul r5.xyz, r4.yzx, r3.zxy          ; p_2 = m.yzx * l.zxy
        mad r3.xyz, -r3.yzx, r4.zxy, r5.xyz ; n = -l.yzx * m.zxy + p_2
        dp3 r3.w, r3.xyz, c4.xyz            ; o = n <.> c_4.xyz
        add r4.xyz, c12.xyz, -r2.yzw        ; p = eyePos - i
        dp3 r4.w, r4.xyz, r4.xyz            ; p_0 = p <.> p
        rsq r4.w, r4.w                      ; p_0 = rsq p_0
        mul r4.xyz, r4.w, r4.xyz            ; p_1 = p_0.xxx * p
        mul r4.w, c1.x, r3.w                ; p_0 = c_1.x * o
        mad r5.xyz, r4.w, r3.xyz, -c4.xyz   ; p_0 = p_0.xxx * n - c_4.xyz
        dp3 r4.x, r5.xyz, r4.xyz            ; p_1 = p_0 <.> p_1
        max r4.x, c2.x, r4.x                ; p_0 = max (c_2.x) p_1
        log r4.x, r4.x                      ; p_0 = log p_0
        mul r4.x, r4.x, c2.w                ; p_0 = p_0 * c_2.w
        exp r4.x, r4.x                      ; p_1 = exp p_0
        mad r5, c3.xxxy, r3.w, c3.zzzy      ; p_1 = c_3.xxxy * o.xxxx + c_3.zzzy
        mul r5, c2.xxy, r5                  ; p_2 = c_2.xxyy * p_1
        mad oD0, c2.zzzy, r4.x, r5          ; oD0 = c_2.zzzy * p_1.xxxx + p_2
        mov r3.w, c1.w                      ; q.w = c_1.w
        mov r3.xyz, r2.yzw                  ; q.x = i.x, q.y = i.y, q.z = i.z
        dp4 oPos.x, r3, c8                  ; oPos.x = q <.> world_1
        dp4 oPos.y, r3, c9                  ; oPos.y = q <.> world_2
        dp4 oPos.z, r3, c10                 ; oPos.z = q <.> world_3
        dp4 oPos.w, r3, c11                 ; oPos.w = q <.> world_4
    ";

    /// <summary>
    /// The VShader base constructor receives the assembly text.
    /// </summary>
    public PlaneTwist() : base(shader) {}

    public override void SetConsts(Device device, Vector4 world_1,
                                   Vector4 world_2, Vector4 world_3,
                                   Vector4 world_4, Vector3 eyePos,
                                   float[] floats) {
      // An empty floats array throws IndexOutOfRangeException here, before any register is set.
      float twistRate = floats[0];
      // The shader reads fixed registers, so a value moved to another register or component gives
      // wrong geometry or colour without any error.
      device.SetVertexShaderConstant(0,
        new float[] { 3.14159f,  0.63662f, 0.5f,      1.5708f });
      device.SetVertexShaderConstant(1,
        new float[] { 2.0f,      4.0f,     8.0f,      1.0f });
      device.SetVertexShaderConstant(2,
        new float[] { 0.0f,      1.0f,     0.6f,      15.0f });
      // twistRate sits in c3.w. At 0, a ≈ 0 for every u, so the surface stays the flat plane i =
      // (4u, v, 0).
      device.SetVertexShaderConstant(3,
        new float[] { 0.4f,      1.0f,     0.3f,      twistRate });
      // Colour uses o = n·c4. Blue is 0.4·o + 0.3 and alpha is o + 1, while c2.xxyy zeroes red and
      // green. Specular reflects c4 as 2·o·n − c4 and dots that with the normalized eye vector.
      // The result is clamped at 0, raised to c2.w = 15 through log and exp, and 0.6 times it is
      // added to red, green and blue.
      device.SetVertexShaderConstant(4,
        new float[] { 0.218218f, -0.872872f, 0.436436f, 0.0f });
      device.SetVertexShaderConstant(5,
        new float[] { -0.218218f, 0.872872f, -0.436436f, 0.0f });
      device.SetVertexShaderConstant(6,
        new float[] { 1.0f,      -0.166667f, 0.00833333f, -0.000198413f });
      device.SetVertexShaderConstant(7,
        new float[] { 1.0f,      -0.5f,     0.0416667f, -0.00138889f });

      // Each oPos component is the dot product of (i, 1) with one of these vectors.
      device.SetVertexShaderConstant(8,  new Vector4[] {world_1});
      device.SetVertexShaderConstant(9,  new Vector4[] {world_2});
      device.SetVertexShaderConstant(10, new Vector4[] {world_3});
      device.SetVertexShaderConstant(11, new Vector4[] {world_4});
      // The shader reads only c12.xyz, subtracting the vertex from it to get the view direction.
      device.SetVertexShaderConstant(12,
       new float[] {eyePos.X, eyePos.Y, eyePos.Z, 0.0f});
    }

    public static Form MakeDemo() {
      // The single twistRate slider is built with the arguments 0, 10 and 5.
      return new Demo("PlaneTwist", 125, 125,
                      new PlaneTwist(),
                      new VSlider[] { new VSlider("twistRate", 0.0f, 10.0f, 5.0f) });
    }

    /// <summary>
    /// Windows Forms requires a single-threaded apartment, and Application.Run returns only after
    /// the form closes.
    /// </summary>
    [STAThread]
    static void Main() { Application.Run(MakeDemo()); }
  }
}
