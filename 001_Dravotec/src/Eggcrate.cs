/*
 * Builds a vertex-shader demo that turns (u, v) texture coordinates into a rippled surface and
 * lights it per vertex. The constructor passes assembly source to VShader, and SetConsts fills
 * registers c0 through c11 in the layout that source expects, so register indices here must stay
 * in step with the shader text. The shader derives position, normal and color from v0 and those
 * constants alone. MakeDemo wraps the shader in a Demo form with two sliders, and Main runs it.
 */
using System;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Device=Microsoft.DirectX.Direct3D.Device;

namespace Dravotec {
/// <summary>
/// Simple shader showing a parametrized eggcrate.
/// </summary>
public class Eggcrate : VShader {
  /// <summary>
  /// Each of u and v is scaled by frequency, offset by 0.5 and cut to its fractional part with
  /// expp, then mapped through c0.y and c0.w to a value a. Powers of a dotted with c5 and c6 give g
  /// and f from v, and l and k from u. The vertex lands at (5u, 5v, magnitude·(k²−l²)·2gf). Two
  /// tangents are normalized and crossed to give the normal s. With magnitude 0 the surface is the
  /// flat plane (5u, 5v, 0), the tangents are (1,0,0) and (0,1,0), and s = (0,0,1).
  /// </summary>
  public Eggcrate() : base(@"
        vs.1.1
        ; c0 = {1.0, 3.14159, 0.5, 1.5708}
        ; c1 = {0.0, 2.0, 5.0, 25.1327}
        ; c2 = {0.6, 1.0, 15.0, 6.28319}
        ; c3 = {1.0, 0.0, 0.4, 0.3}
        ; c4 = {0.218218, 0.872872, 0.436436, 0.0}
        ; c5 = {1.0, -0.166667, 0.00833333, -0.000198413}
        ; c6 = {1.0, -0.5, 0.0416667, -0.00138889}
        ; uniform: world_1 = c7, world_2 = c8, world_3 = c9, world_4 = c10, eyePos = c11.xyz, frequency = c4.w, magnitude = c11.w
        ; varying: u = v0.x, v = v0.y
        dcl_texcoord0 v0
        mov r0, c0                          ; p_2 = c_0
        mad r0.x, c4.w, v0.y, r0.z          ; p_0 = frequency * v + p_2.z
        expp r0, r0.x                       ; p_1 = expp p_0
        mad r0.x, c0.y, r0.y, -c0.w         ; a = c_0.y * p_1.y - c_0.w
        mul r0.y, r0.x, r0.x                ; b = a * a
        mul r0.z, r0.y, r0.y                ; c = b * b
        mul r1.w, r0.z, r0.y                ; d.w = c * b
        mov r1.x, c0.x                      ; d.x = c_0.x
        mov r1.yz, r0.xyz                   ; d.y = b, d.z = c
        mov r2, c0                          ; p_2 = c_0
        mad r0.y, c4.w, v0.x, r2.z          ; p_0 = frequency * u + p_2.z
        expp r2, r0.y                       ; p_1 = expp p_0
        mad r0.y, c0.y, r2.y, -c0.w         ; e = c_0.y * p_1.y - c_0.w
        mul r2, r0.x, r1                    ; p_1 = a.xxxx * d
        dp4 r0.z, c5, r2                    ; g = c_5 <.> p_1
        dp4 r0.w, c6, r1                    ; f = c_6 <.> d
        mul r3.x, r0.y, r0.y                ; h = e * e
        mul r3.y, r3.x, r3.x                ; i = h * h
        mul r2.w, r3.y, r3.x                ; j.w = i * h
        mov r2.x, c0.x                      ; j.x = c_0.x
        mov r2.yz, r3.xxy                   ; j.y = h, j.z = i
        mul r3, r0.y, r2                    ; p_1 = e.xxxx * j
        dp4 r3.x, c5, r3                    ; l = c_5 <.> p_1
        dp4 r3.y, c6, r2                    ; k = c_6 <.> j
        mul r3.z, r3.y, r3.y                ; p_2 = k * k
        mad r3.z, -r3.x, r3.x, r3.z         ; m = -l * l + p_2
        mul r3.w, c1.y, r0.z                ; p_0 = c_1.y * g
        mul r3.w, r3.w, r0.w                ; p_1 = p_0 * f
        mul r4.z, r3.z, r3.w                ; p_1.z = m * p_1
        mov r4.xy, v0.xy                    ; p_1.x = u, p_1.y = v
        mov r5.xy, c1.z                     ; p_0.x = c_1.z, p_0.y = c_1.z
        mov r5.z, c11.w                     ; p_0.z = magnitude
        mul r4.xyz, r5.xyz, r4.xyz          ; n = p_0 * p_1
        mul r3.w, r0.w, r0.w                ; p_2 = f * f
        mad r3.w, -r0.z, r0.z, r3.w         ; p_0 = -g * g + p_2
        mov r4.w, c4.w                      ; p_1 = frequency
        mul r4.w, c2.w, r4.w                ; p_1 = c_2.w * p_1
        mul r3.w, r3.w, r4.w                ; p_1 = p_0 * p_1
        mul r3.w, r3.z, r3.w                ; p_1 = m * p_1
        mul r5.z, c11.w, r3.w               ; o.z = magnitude * p_1
        mov r5.xy, c1.xz                    ; o.x = c_1.x, o.y = c_1.z
        dp3 r3.w, r5.xyz, r5.xyz            ; p_0 = o <.> o
        rsq r3.w, r3.w                      ; p_0 = rsq p_0
        mul r5.xyz, r3.w, r5.xyz            ; q = p_0.xxx * o
        mul r3.w, r3.x, r3.y                ; p_0 = l * k
        mul r3.w, r3.w, c4.w                ; p_1 = p_0 * frequency
        mul r4.w, r0.z, r0.w                ; p_0 = g * f
        mul r3.w, r4.w, r3.w                ; p_1 = p_0 * p_1
        mul r3.w, c1.w, r3.w                ; p_1 = c_1.w * p_1
        mul r6.z, -c11.w, r3.w              ; p.z = -magnitude * p_1
        mov r6.xy, c1.zx                    ; p.x = c_1.z, p.y = c_1.x
        dp3 r3.w, r6.xyz, r6.xyz            ; p_0 = p <.> p
        rsq r3.w, r3.w                      ; p_0 = rsq p_0
        mul r6.xyz, r3.w, r6.xyz            ; r = p_0.xxx * p
        mul r7.xyz, r6.yzx, r5.zxy          ; p_2 = r.yzx * q.zxy
        mad r5.xyz, -r5.yzx, r6.zxy, r7.xyz ; s = -q.yzx * r.zxy + p_2
        dp3 r3.w, r5.xyz, c4.xyz            ; t = s <.> c_4.xyz
        add r6.xyz, c11.xyz, -r4.xyz        ; w = eyePos - n
        dp3 r4.w, r6.xyz, r6.xyz            ; p_0 = w <.> w
        rsq r4.w, r4.w                      ; p_0 = rsq p_0
        mul r6.xyz, r4.w, r6.xyz            ; p_1 = p_0.xxx * w
        mul r4.w, c1.y, r3.w                ; p_0 = c_1.y * t
        mad r7.xyz, r4.w, r5.xyz, -c4.xyz   ; p_0 = p_0.xxx * s - c_4.xyz
        dp3 r4.w, r7.xyz, r6.xyz            ; p_1 = p_0 <.> p_1
        max r4.w, c1.x, r4.w                ; p_0 = max (c_1.x) p_1
        log r4.w, r4.w                      ; p_0 = log p_0
        mul r4.w, r4.w, c2.z                ; p_0 = p_0 * c_2.z
        exp r4.w, r4.w                      ; p_1 = exp p_0
        mad r6, c3.zzzx, r3.w, c3.wwwx      ; p_1 = c_3.zzzx * t.xxxx + c_3.wwwx
        mul r6, c3.xxyx, r6                 ; p_2 = c_3.xxyx * p_1
        mad oD0, c2.xxxy, r4.w, r6          ; oD0 = c_2.xxxy * p_1.xxxx + p_2
        mov r5.w, c0.x                      ; x.w = c_0.x
        mov r5.xyz, r4.xyz                  ; x.x = n.x, x.y = n.y, x.z = n.z
        dp4 oPos.x, r5, c7                  ; oPos.x = x <.> world_1
        dp4 oPos.y, r5, c8                  ; oPos.y = x <.> world_2
        dp4 oPos.z, r5, c9                  ; oPos.z = x <.> world_3
        dp4 oPos.w, r5, c10                 ; oPos.w = x <.> world_4
    ") { }

  /// <summary>Sets constants</summary>
  public override void SetConsts(Device device,
                                 Vector4 world_1, 
                                 Vector4 world_2, 
                                 Vector4 world_3, 
                                 Vector4 world_4, 
                                 Vector3 eyePos, 
                                 float[] floats) {
    // floats needs at least two entries, frequency at index 0 and magnitude at index 1. A shorter
    // array throws IndexOutOfRangeException before any constant is set.
    float frequency = floats[0];
    float magnitude = floats[1];
    // Registers c0 through c6 repeat the values in the shader's header comments. The shader uses
    // c0.z as the 0.5 offset and c0.x as the homogeneous w of 1.
    device.SetVertexShaderConstant( 
        0, new float[] {1.0f, 3.14159f, 0.5f, 1.5708f});
    device.SetVertexShaderConstant( 
        1, new float[] {0.0f, 2.0f, 5.0f, 25.1327f});
    // c2.z is an exponent. The shader clamps the specular dot product at c1.x, then computes
    // exp(log(x)·c2.z), which raises x to that power; c2.xxxy then scales the result into the
    // color.
    device.SetVertexShaderConstant( 
        2, new float[] {0.6f, 1.0f, 15.0f, 6.28319f});
    // c3 shapes the diffuse term. With t = s·c4.xyz, red and green get 0.4t+0.3, blue gets 0 after
    // the c3.xxyx mask, and alpha gets t+1, before the specular term is added.
    device.SetVertexShaderConstant( 
        3, new float[] {1.00000000f, 0.00000000f, 0.40000001f, 0.30000001f});
    // c4.xyz serves as the light direction for t and for the reflection 2t·s − c4.xyz, which is
    // dotted with the normalized vector toward eyePos. c4.w carries frequency.
    device.SetVertexShaderConstant( 
        4, new float[] {0.218218f, 0.872872f, 0.436436f, frequency});
    // The shader dots c5 with the odd powers (a, a³, a⁵, a⁷) and c6 with the even powers (1, a²,
    // a⁴, a⁶).
    device.SetVertexShaderConstant( 
        5, 
        new float[] {1.0f, -0.166667f, 0.00833333f, 
                     -0.000198413f});
    device.SetVertexShaderConstant( 
        6, 
        new float[] {1.0f, -0.5f, 0.0416667f, -0.00138889f});
    // The shader dots the position (x, y, z, 1) with c7 through c10 in turn, so these four vectors
    // act as the rows of the transform that yields oPos.
    device.SetVertexShaderConstant(7, new Vector4[] { world_1 });
    device.SetVertexShaderConstant(8, new Vector4[] { world_2 });
    device.SetVertexShaderConstant(9, new Vector4[] { world_3 });
    device.SetVertexShaderConstant(10,new Vector4[] { world_4 });
    // eyePos fills c11.xyz, and magnitude fills c11.w, which the shader reads as the height scale.
    device.SetVertexShaderConstant( 
        11, new float[] {eyePos.X, eyePos.Y, eyePos.Z, magnitude });
  }

  /// <summary>Make demo</summary>
  public static Form MakeDemo() {
    // Each VSlider is named after one of the two values SetConsts reads from floats.
    return new Demo("Eggcrate", 125, 125, new Eggcrate(), 
      new VSlider("frequency",  0.0f, 10.0f, 3.0f),
      new VSlider("magnitude",  0.0f,  1.0f, 0.2f));
  }

  /// <summary>Run demo</summary>
  [STAThread]
  static void Main() {
    // Windows Forms needs the STAThread attribute on Main, and Application.Run blocks until the
    // demo form closes.
    Application.Run(MakeDemo());
  }

}

}  // namespace Dravotec
