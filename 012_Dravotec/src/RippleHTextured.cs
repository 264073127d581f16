/*
 * Builds a vs.1.1 vertex shader that reads only a texture coordinate (u, v) for each vertex. From
 * it the shader computes a rippled surface point, that point's normal, a lit checkerboard colour
 * and the transformed position. SetConsts must fill registers c0 through c11 before drawing,
 * because the shader takes every number it uses from them, including the user's frequency and
 * magnitude. MakeDemo pairs the shader with two sliders, and Main runs that form.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dravotec
{
    /// <summary>
    /// Normal: the u- and v-tangents (3.5, 0, ∂z/∂u) and (0, 3.5, ∂z/∂v) are normalised and
    /// crossed, u-tangent first, so flat ground gives +z. Colour: with 7 cells per unit, vertices
    /// whose u and v half-cell tests agree get yellow (1,1,0), others red (1,0,0). This is scaled
    /// by 0.4·(N·c4.xyz)+0.1, and 0.6·max(0, R·V)^15 is added, where R = 2(N·c4.xyz)N − c4.xyz and
    /// V points from the untransformed point to eyePos.
    /// </summary>
    public class RippleHTextured : VShader
    {
        /// <summary>
        /// Surface is x = 3.5u, y = 3.5v, z = magnitude·sin(2π·frequency·ρ), with ρ = sqrt(u²+v²).
        /// The fraction of frequency·ρ + 0.5 maps to c in [−π/2, π/2), where the Taylor series in
        /// c5 and c6 give sin c and cos c. Then 2·sin c·cos c and cos²c − sin²c equal the sine and
        /// cosine of 2π·frequency·ρ. Example: frequency 5, u 0.3, v 0.4 give ρ 0.5, then 2.5 + 0.5
        /// = 3.0, fraction 0, c = −π/2, so the height is 0.
        /// </summary>
        public RippleHTextured()
            :
            base(@"
        vs.1.1
        ; c0 = {0.5, 1.0, 3.14159, 1.5708}
        ; c1 = {0.0, 2.0, 3.5, 12.5664}
        ; c2 = {0.6, 1.0, 7.0, 15.0}
        ; c3 = {0.0, 1.0, 0.4, 0.1}
        ; c4 = {0.218218, 0.872872, 0.436436, 0.0}
        ; c5 = {1.0, -0.166667, 0.00833333, -0.000198413}
        ; c6 = {1.0, -0.5, 0.0416667, -0.00138889}
        ; uniform: world_1 = c7, world_2 = c8, world_3 = c9, world_4 = c10, eyePos = c11.xyz, frequency = c4.w, magnitude = c11.w
        ; varying: u = v0.x, v = v0.y
        dcl_texcoord0 v0
        mul r0.x, v0.x, v0.x                ; p_2 = u * u
        mad r0.x, v0.y, v0.y, r0.x          ; a = v * v + p_2
        rsq r0.y, r0.x                      ; b = rsq a
        rcp r0.z, c4.w                      ; p_0 = rcp frequency
        mul r0.z, r0.z, r0.y                ; p_0 = p_0 * b
        rcp r0.z, r0.z                      ; p_0 = rcp p_0
        add r0.z, r0.z, c0.x                ; p_0 = p_0 + c_0.x
        expp r1, r0.z                       ; p_1 = expp p_0
        mad r0.z, c0.z, r1.y, -c0.w         ; c = c_0.z * p_1.y - c_0.w
        mul r0.w, r0.z, r0.z                ; d = c * c
        mul r2.x, r0.w, r0.w                ; e = d * d
        mul r1.w, r2.x, r0.w                ; f.w = e * d
        mov r1.x, c0.y                      ; f.x = c_0.y
        mov r1.y, r0.w                      ; f.y = d
        mov r1.z, r2.x                      ; f.z = e
        mul r2, r0.z, r1                    ; p_1 = c.xxxx * f
        dp4 r0.w, c5, r2                    ; h = c_5 <.> p_1
        dp4 r2.x, c6, r1                    ; g = c_6 <.> f
        mul r2.w, c1.y, r0.w                ; p_0 = c_1.y * h
        mul r2.w, r2.w, r2.x                ; p_1.z = p_0 * g
        mov r2.yz, v0.xxy                   ; p_1.x = u, p_1.y = v
        mov r3.xy, c1.z                     ; p_0.x = c_1.z, p_0.y = c_1.z
        mov r3.z, c11.w                     ; p_0.z = magnitude
        mul r2.yzw, r3.zxyz, r2.wyzw        ; i = p_0 * p_1
        mul r3.x, r2.x, r2.x                ; p_2 = g * g
        mad r3.x, -r0.w, r0.w, r3.x         ; j = -h * h + p_2
        mul r3.y, c1.y, r0.x                ; p_0 = c_1.y * a
        rcp r3.y, r3.y                      ; k = rcp p_0
        mul r3.z, c4.w, r0.x                ; l = frequency * a
        mul r3.w, v0.y, r0.y                ; p_0 = v * b
        mul r3.w, r3.w, r3.y                ; p_0 = p_0 * k
        mul r3.w, r3.w, r3.z                ; p_1 = p_0 * l
        mul r3.w, c1.w, r3.w                ; p_1 = c_1.w * p_1
        mul r3.w, r3.x, r3.w                ; p_1 = j * p_1
        mul r4.z, c11.w, r3.w               ; m.z = magnitude * p_1
        mov r4.xy, c1.xz                    ; m.x = c_1.x, m.y = c_1.z
        dp3 r3.w, r4.xyz, r4.xyz            ; p_0 = m <.> m
        rsq r3.w, r3.w                      ; p_0 = rsq p_0
        mul r4.xyz, r3.w, r4.xyz            ; o = p_0.xxx * m
        mul r3.w, v0.x, r0.y                ; p_0 = u * b
        mul r3.w, r3.w, r3.y                ; p_0 = p_0 * k
        mul r3.w, r3.w, r3.z                ; p_1 = p_0 * l
        mul r3.w, c1.w, r3.w                ; p_1 = c_1.w * p_1
        mul r3.w, r3.x, r3.w                ; p_1 = j * p_1
        mul r5.z, c11.w, r3.w               ; n.z = magnitude * p_1
        mov r5.xy, c1.zx                    ; n.x = c_1.z, n.y = c_1.x
        dp3 r3.w, r5.xyz, r5.xyz            ; p_0 = n <.> n
        rsq r3.w, r3.w                      ; p_0 = rsq p_0
        mul r5.xyz, r3.w, r5.xyz            ; p = p_0.xxx * n
        mul r6.xyz, r5.yzx, r4.zxy          ; p_2 = p.yzx * o.zxy
        mad r3.xyz, -r4.yzx, r5.zxy, r6.xyz ; q = -o.yzx * p.zxy + p_2
        dp3 r3.w, r3.xyz, c4.xyz            ; r = q <.> c_4.xyz
        mul r4.x, c2.z, v0.x                ; p_0 = c_2.z * u
        expp r4, r4.x                       ; p_1 = expp p_0
        sge r4.x, c0.x, r4.y                ; s = c_0.x >= p_1.y
        mul r4.y, c2.z, v0.y                ; p_0 = c_2.z * v
        expp r5, r4.y                       ; p_1 = expp p_0
        sge r4.y, c0.x, r5.y                ; t = c_0.x >= p_1.y
        sge r4.z, r4.x, r4.y                ; p_0 = s >= t
        sge r4.w, r4.y, r4.x                ; p_1 = t >= s
        min r4.x, r4.z, r4.w                ; p_0 = min p_0 p_1
        mad r4, r4.x, c3.xyx, c3.yxxy       ; p_0 = p_0.xxxx * c_3.xyxx + c_3.yxxy
        mad r5, c3.zzzy, r3.w, c3.wwwy      ; p_1 = c_3.zzzy * r.xxxx + c_3.wwwy
        mul r4, r4, r5                      ; p_2 = p_0 * p_1
        add r5.xyz, c11.xyz, -r2.yzw        ; w = eyePos - i
        dp3 r5.w, r5.xyz, r5.xyz            ; p_0 = w <.> w
        rsq r5.w, r5.w                      ; p_0 = rsq p_0
        mul r5.xyz, r5.w, r5.xyz            ; p_1 = p_0.xxx * w
        mul r5.w, c1.y, r3.w                ; p_0 = c_1.y * r
        mad r6.xyz, r5.w, r3.xyz, -c4.xyz   ; p_0 = p_0.xxx * q - c_4.xyz
        dp3 r5.x, r6.xyz, r5.xyz            ; p_1 = p_0 <.> p_1
        max r5.x, c1.x, r5.x                ; p_0 = max (c_1.x) p_1
        log r5.x, r5.x                      ; p_0 = log p_0
        mul r5.x, r5.x, c2.w                ; p_0 = p_0 * c_2.w
        exp r5.x, r5.x                      ; p_1 = exp p_0
        mad oD0, c2.xxxy, r5.x, r4          ; oD0 = c_2.xxxy * p_1.xxxx + p_2
        mov r3.w, c0.y                      ; x.w = c_0.y
        mov r3.xyz, r2.yzw                  ; x.x = i.x, x.y = i.y, x.z = i.z
        dp4 oPos.x, r3, c7                  ; oPos.x = x <.> world_1
        dp4 oPos.y, r3, c8                  ; oPos.y = x <.> world_2
        dp4 oPos.z, r3, c9                  ; oPos.z = x <.> world_3
        dp4 oPos.w, r3, c10                 ; oPos.w = x <.> world_4
    ")
        { }

        /// <summary>
        /// Frequency rides in the spare w lane of c4 and magnitude in the w lane of c11, so they
        /// must arrive as floats[0] and floats[1]. A shorter array throws at the reads below,
        /// before any register is set.
        /// </summary>
        public override void SetConsts(Device device,
            Vector4 world_1, Vector4 world_2, Vector4 world_3, Vector4 world_4,
            Vector3 eyePos, float[] floats)
        {
            float frequency = floats[0];
            float magnitude = floats[1];
            // c0.z and c0.w act as π and π/2 when mapping the reduced phase. c0.x is both the
            // phase offset and the half-cell threshold of the checker.
            device.SetVertexShaderConstant(0, new float[] {
                0.5f,
                1.0f,
                3.14159f,
                1.5708f
                });
            // c1.w is 4π. With k = 1/(2ρ²) and l = frequency·ρ², the slope product 4π·v·(1/ρ)·k·l
            // reduces to 2π·frequency·v/ρ. c1.x also clamps the specular dot product at zero.
            device.SetVertexShaderConstant(1, new float[] {
                0.0f,
                2.0f,
                3.5f,
                12.5664f
                });
            // c2.z sets checker cells per unit of u and v. c2.w is the specular exponent applied
            // through log and exp, and c2.xxx scales the specular colour.
            device.SetVertexShaderConstant(2, new float[] {
                0.6f,
                1.0f,
                7.0f,
                15.0f
                });
            // c3 feeds both the red/yellow choice and the 0.4·d+0.1 diffuse factor.
            device.SetVertexShaderConstant(3, new float[] {
                0.0f,
                1.0f,
                0.4f,
                0.1f
                });
            // The first three values have squares summing to about 1. The shader treats them as a
            // unit direction, dotting it with the normal and reflecting it for the specular term.
            device.SetVertexShaderConstant(4, new float[] {
                0.218218f,
                0.872872f,
                0.436436f,
                frequency
                });
            // Sine series coefficients 1, −1/6, 1/120, −1/5040 are applied to c, c³, c⁵ and c⁷.
            // They stay accurate because c never leaves [−π/2, π/2).
            device.SetVertexShaderConstant(5, new float[] {
                1.0f,
                -0.166667f,
                0.00833333f,
                -0.000198413f
                });
            // Cosine series coefficients 1, −1/2, 1/24, −1/720 are applied to 1, c², c⁴ and c⁶.
            device.SetVertexShaderConstant(6, new float[] {
                1.0f,
                -0.5f,
                0.0416667f,
                -0.00138889f
                });
            // Each vector is dotted with (x, y, z, 1) to give one component of oPos. The four must
            // therefore be the rows of the full transform to clip space, because the shader
            // applies nothing else.
            device.SetVertexShaderConstant(7, new Vector4[] { world_1 });
            device.SetVertexShaderConstant(8, new Vector4[] { world_2 });
            device.SetVertexShaderConstant(9, new Vector4[] { world_3 });
            device.SetVertexShaderConstant(10, new Vector4[] { world_4 });
            // eyePos is compared with the untransformed point (3.5u, 3.5v, z), so it must be given
            // in that same space.
            device.SetVertexShaderConstant(11, new float[] { eyePos.X, eyePos.Y, eyePos.Z, magnitude });
        }

        /// <summary>
        /// The sliders are listed as frequency then magnitude, the same order in which SetConsts
        /// reads floats[0] and floats[1].
        /// </summary>
        public static System.Windows.Forms.Form MakeDemo()
        {
            return new Demo("RippleHTextured", 125, 125,
                new RippleHTextured(),
                new VSlider("frequency", 0, 10, 5),
                new VSlider("magnitude", 0, 1, 0.1f)
                );
        }

        /// <summary>
        /// Windows Forms expects its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.Windows.Forms.Application.Run(RippleHTextured.MakeDemo());
        }
    }
}
