/*
 * Bends a flat (u,v) patch into a dome standing on a plane and lights it, all in a vertex shader.
 * The dome is lowered by a cut height minZ, and any point that would fall below zero is clamped
 * onto the plane. SetConsts loads constant registers c0–c8, which the shader reads, so it has to
 * run before drawing. MakeDemo wraps the shader in a Demo form with a single minZ slider, and Main
 * runs that form.
 */
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;

namespace Dravotec
{
	/// <summary>
	/// DimpleCutoff shader class.
	/// </summary>
	public class DimpleCutoff: VShader
	{
		/// <summary>
		/// The shader sets x=3u and y=3v. Where a=u²+v² &lt; 1/9, z = sqrt(1-9a) - minZ; elsewhere
		/// z = -minZ. Every z is then clamped at 0. For example, u=0.1, v=0 gives a=0.01, b=0.91
		/// and z≈0.954-minZ. The v and u tangents get z-slopes of -9v/sqrt(b) and -9u/sqrt(b) only
		/// where that z stays above 0, so the flat region's normal is (0,0,1). The normal o is
		/// cross(u-tangent, v-tangent). With p = o·c3.xyz and s = max(R·V,0)^15, where R = 2p·o -
		/// c3.xyz and V points to eyePos, oD0 = (0.6s, 0.6s+0.4p+0.3, 0.6s, s+p+1).
		/// </summary>
		public DimpleCutoff() : base(@"
        vs.1.1
        ; c0 = {0.0, 1.0, 0.111111, 9.0}
        ; c1 = {2.0, 15.0, 3.0, 18.0}
        ; c2 = {0.4, 1.0, 0.3, 0.6}
        ; c3 = {0.218218, 0.872872, 0.436436, 0.0}
        ; uniform: world_1 = c4, world_2 = c5, world_3 = c6, world_4 = c7, eyePos = c8.xyz, minZ = c3.w
        ; varying: u = v0.x, v = v0.y
        dcl_texcoord0 v0
        mul r0.x, v0.x, v0.x                ; p_2 = u * u
        mad r0.x, v0.y, v0.y, r0.x          ; a = v * v + p_2
        mad r0.y, -c0.w, r0.x, c0.y         ; b = -c_0.w * a + c_0.y
        slt r0.z, r0.x, c0.z                ; c = a < c_0.z
        rsq r0.w, r0.y                      ; d = rsq b
        rcp r1.x, r0.w                      ; p_1 = rcp d
        mad r1.x, r0.z, r1.x, -c3.w         ; e = c * p_1 - minZ
        mul r1.y, c1.z, v0.x                ; f = c_1.z * u
        mul r1.z, c1.z, v0.y                ; g = c_1.z * v
        max r1.w, r1.x, c0.x                ; h = max e (c_0.x)
        mul r2.x, c1.x, r0.y                ; p_0 = c_1.x * b
        rcp r2.x, r2.x                      ; j = rcp p_0
        slt r2.y, c0.x, r1.x                ; i = c_0.x < e
        mul r2.z, -c1.w, v0.y               ; p_0 = -c_1.w * v
        mul r2.z, r2.z, r0.w                ; p_0 = p_0 * d
        mul r2.z, r2.z, r2.x                ; p_0 = p_0 * j
        mul r2.z, r2.z, r0.y                ; p_1 = p_0 * b
        mul r2.z, r0.z, r2.z                ; p_1 = c * p_1
        mul r3.z, r2.y, r2.z                ; k.z = i * p_1
        mov r3.x, c0.x                      ; k.x = c_0.x
        mov r3.y, c1.z                      ; k.y = c_1.z
        dp3 r2.z, r3.xyz, r3.xyz            ; p_0 = k <.> k
        rsq r2.z, r2.z                      ; p_0 = rsq p_0
        mul r3.xyz, r2.z, r3.xyz            ; m = p_0.xxx * k
        mul r2.z, -c1.w, v0.x               ; p_0 = -c_1.w * u
        mul r2.z, r2.z, r0.w                ; p_0 = p_0 * d
        mul r2.z, r2.z, r2.x                ; p_0 = p_0 * j
        mul r2.z, r2.z, r0.y                ; p_1 = p_0 * b
        mul r2.z, r0.z, r2.z                ; p_1 = c * p_1
        mul r4.z, r2.y, r2.z                ; l.z = i * p_1
        mov r4.y, c0.x                      ; l.y = c_0.x
        mov r4.x, c1.z                      ; l.x = c_1.z
        dp3 r2.z, r4.xyz, r4.xyz            ; p_0 = l <.> l
        rsq r2.z, r2.z                      ; p_0 = rsq p_0
        mul r4.xyz, r2.z, r4.xyz            ; n = p_0.xxx * l
        mul r5.xyz, r4.yzx, r3.zxy          ; p_2 = n.yzx * m.zxy
        mad r2.xyz, -r3.yzx, r4.zxy, r5.xyz ; o = -m.yzx * n.zxy + p_2
        dp3 r2.w, r2.xyz, c3.xyz            ; p = o <.> c_3.xyz
        mov r3.xyz, r1.yzw                  ; p_1.x = f, p_1.y = g, p_1.z = h
        add r3.xyz, c8.xyz, -r3.xyz         ; q = eyePos - p_1
        dp3 r3.w, r3.xyz, r3.xyz            ; p_0 = q <.> q
        rsq r3.w, r3.w                      ; p_0 = rsq p_0
        mul r3.xyz, r3.w, r3.xyz            ; p_1 = p_0.xxx * q
        mul r3.w, c1.x, r2.w                ; p_0 = c_1.x * p
        mad r4.xyz, r3.w, r2.xyz, -c3.xyz   ; p_0 = p_0.xxx * o - c_3.xyz
        dp3 r3.x, r4.xyz, r3.xyz            ; p_1 = p_0 <.> p_1
        max r3.x, c0.x, r3.x                ; p_0 = max (c_0.x) p_1
        log r3.x, r3.x                      ; p_0 = log p_0
        mul r3.x, r3.x, c1.y                ; p_0 = p_0 * c_1.y
        exp r3.x, r3.x                      ; p_1 = exp p_0
        mad r4, c2.xxxy, r2.w, c2.zzzy      ; p_1 = c_2.xxxy * p.xxxx + c_2.zzzy
        mul r4, c0.xyxy, r4                 ; p_2 = c_0.xyxy * p_1
        mad oD0, c2.wwwy, r3.x, r4          ; oD0 = c_2.wwwy * p_1.xxxx + p_2
        mov r2.w, c0.y                      ; r.w = c_0.y
        mov r2.xyz, r1.yzw                  ; r.x = f, r.y = g, r.z = h
        dp4 oPos.x, r2, c4                  ; oPos.x = r <.> world_1
        dp4 oPos.y, r2, c5                  ; oPos.y = r <.> world_2
        dp4 oPos.z, r2, c6                  ; oPos.z = r <.> world_3
        dp4 oPos.w, r2, c7                  ; oPos.w = r <.> world_4
    ")
		{}
	
			/// <summary>
			/// Register numbers must match the shader header: c0–c3 hold fixed factors and the cut
			/// height, c4–c7 hold the matrix rows, and c8.xyz holds the eye position.
			/// </summary>
			public override void SetConsts(Device device,
				Vector4 world_1, Vector4 world_2, Vector4 world_3, Vector4 world_4,
				Vector3 eyePos, float[] floats)
			{
				// Only floats[0] is read, so the array needs at least one element; the value
				// becomes c3.w and is subtracted from every dome height before the clamp.
				float minZ = floats[0];
				// c0.z is 1/9, the squared-radius limit of the dome, and c0.w is its reciprocal 9;
				// the two must stay consistent for b to reach zero at the dome's rim.
				device.SetVertexShaderConstant(0, new float[] {
				                                              	0.0f, 1.0f, 0.111111f, 9.0f
				                                              });
				// c1.y is the specular exponent, applied as exp(15·log s); c1.z is the scale from
				// (u,v) to x and y.
				device.SetVertexShaderConstant(1, new float[] {
				                                              	2.0f, 15.0f, 3.0f, 18.0f
				                                              });
				device.SetVertexShaderConstant(2, new float[] {
				                                              	0.4f, 1.0f, 0.3f, 0.6f
				                                              });
				// The shader dots c3.xyz with the normal and reflects it about that normal; minZ
				// goes in the otherwise unused w slot.
				device.SetVertexShaderConstant(3, new float[] {
				                                              	0.218218f, 0.872872f, 0.436436f, minZ
				                                              });
				// Each row is dotted with (x,y,z,1) and written straight to oPos, so these rows
				// must already carry the whole transform to clip space.
				device.SetVertexShaderConstant(4, new Vector4[] { world_1 });
				device.SetVertexShaderConstant(5, new Vector4[] { world_2 });
				device.SetVertexShaderConstant(6, new Vector4[] { world_3 });
				device.SetVertexShaderConstant(7, new Vector4[] { world_4 });
				// The shader reads only c8.xyz, so w is filler.
				device.SetVertexShaderConstant(8, new float[] {
				                                              	eyePos.X, eyePos.Y, eyePos.Z, 0.0f
				                                              });
			}
	
		
		public static Form MakeDemo()
		{
			// The one slider is named minZ, the name of the single value SetConsts reads.
			return new Demo("DimpleCutoff", 125, 125, new DimpleCutoff(), new VSlider[] {
				new VSlider("minZ", 0.0f, 1.0f, 0.0f)
			});
		}
		
		/// <summary>
		/// Windows Forms needs a single-threaded apartment; Application.Run blocks until the demo
		/// form closes.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(MakeDemo());
		}
		
	}
}
