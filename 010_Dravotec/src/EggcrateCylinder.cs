/*
 * Draws a bumpy cylinder on the GPU. A vs.1.1 vertex shader turns each grid vertex's (u, v)
 * texture coordinate into a point on a cylinder whose radius rises and falls in an egg-crate
 * pattern. It then builds a normal from two tangents and lights the vertex with a red diffuse term
 * plus a specular highlight. SetConsts must fill registers c0 to c12 before drawing, because every
 * shader input other than (u, v) comes from them. MakeDemo pairs the shader with sliders for
 * frequency, magnitude and height, and Main runs that window.
 */
namespace Dravotec
{
 /// <summary>
 /// Lighting inside the shader works like this. The normal is the normalized cross product of two
 /// normalized tangents, and ba is its dot with the unit light direction c4.xyz. The view vector
 /// runs from 0.75·position to eyePos. The reflection 2·ba·normal − light is dotted with that view
 /// vector, clamped at 0 and raised to the 15th power by log, multiply and exp. The result is red =
 /// 0.4·ba + 0.1 + 0.6·spec, green = blue = 0.6·spec, and alpha = ba + 1 + spec.
 /// </summary>
 public class EggcrateCylinder : VShader
 {
	 /// <summary>
	 /// Sines and cosines use no trig instructions. expp takes the fractional part, then ·2π − π
	 /// maps the angle into [−π, π), and dot products of the angle's powers with c6 and c7 give
	 /// sine and cosine series. For example, at v = 0.25: frac(0.5 − 0.25)·2π − π = −π/2, so f ≈ −1
	 /// and o ≈ 0. Each vertex lands at (o·q, f·q, height·u), where q = 1 +
	 /// magnitude·cos(2π·frequency·u)·sin(2π·frequency·v). The drawn position is 0.75 times that
	 /// point, dotted with c8..c11.
	 /// </summary>
	 public EggcrateCylinder() : base(
		"\r\n" +

		"        vs.1.1\r\n" +
		"        ; c0 = {6.28319, 1.0, 0.5, 3.14159}\r\n" +
		"        ; c1 = {0.0, 0.75, 15.0, 4.71239}\r\n" +
		"        ; c2 = {0.1, 1.0, 0.6, 2.0}\r\n" +
		"        ; c3 = {1.0, 0.0, 0.4, 0.0}\r\n" +
		"        ; c4 = {0.218218, -0.872872, 0.436436, 0.0}\r\n" +
		"        ; c5 = {-0.218218, 0.872872, -0.436436, 0.0}\r\n" +
		"        ; c6 = {1.0, -0.166667, 0.00833333, -0.000198413}\r\n" +
		"        ; c7 = {1.0, -0.5, 0.0416667, -0.00138889}\r\n" +
		"        ; uniform: world_1 = c8, world_2 = c9, world_3 = c10, world_4 = c11, eyePos = c12.xyz, frequency = c3.w, magnitude = c4.w, height = c5.w\r\n" +
		"        ; varying: u = v0.x, v = v0.y\r\n" +
		"        dcl_texcoord0 v0\r\n" +
		"        add r0.x, -v0.y, c0.z               ; p_0 = -v + c_0.z\r\n" +
		"        expp r0, r0.x                       ; p_0 = expp p_0\r\n" +
		"        mad r0.x, r0.y, c0.x, -c0.w         ; a = p_0.y * c_0.x - c_0.w\r\n" +
		"        mul r0.y, r0.x, r0.x                ; b = a * a\r\n" +
		"        mul r0.z, r0.y, r0.y                ; c = b * b\r\n" +
		"        mul r1.w, r0.z, r0.y                ; d.w = c * b\r\n" +
		"        mov r1.x, c0.y                      ; d.x = c_0.y\r\n" +
		"        mov r1.yz, r0.xyz                   ; d.y = b, d.z = c\r\n" +
		"        mov r2, c0                          ; p_2 = c_0\r\n" +
		"        mad r0.y, c3.w, v0.x, r2.z          ; p_0 = frequency * u + p_2.z\r\n" +
		"        expp r2, r0.y                       ; p_0 = expp p_0\r\n" +
		"        mad r0.y, r2.y, c0.x, -c0.w         ; e = p_0.y * c_0.x - c_0.w\r\n" +
		"        mul r2, r0.x, r1                    ; p_1 = a.xxxx * d\r\n" +
		"        dp4 r0.z, c6, r2                    ; f = c_6 <.> p_1\r\n" +
		"        mul r0.w, r0.y, r0.y                ; g = e * e\r\n" +
		"        mul r3.x, r0.w, r0.w                ; h = g * g\r\n" +
		"        mul r2.w, r3.x, r0.w                ; j.w = h * g\r\n" +
		"        mov r2.x, c0.y                      ; j.x = c_0.y\r\n" +
		"        mov r2.y, r0.w                      ; j.y = g\r\n" +
		"        mov r2.z, r3.x                      ; j.z = h\r\n" +
		"        mov r3, c0                          ; p_2 = c_0\r\n" +
		"        mad r0.w, c3.w, v0.y, r3.z          ; p_0 = frequency * v + p_2.z\r\n" +
		"        expp r3, r0.w                       ; p_0 = expp p_0\r\n" +
		"        mad r0.w, r3.y, c0.x, -c0.w         ; i = p_0.y * c_0.x - c_0.w\r\n" +
		"        mul r4.x, r0.w, r0.w                ; k = i * i\r\n" +
		"        mul r4.y, r4.x, r4.x                ; l = k * k\r\n" +
		"        mul r3.w, r4.y, r4.x                ; m.w = l * k\r\n" +
		"        mov r3.x, c0.y                      ; m.x = c_0.y\r\n" +
		"        mov r3.yz, r4.xxy                   ; m.y = k, m.z = l\r\n" +
		"        mul r4, r0.w, r3                    ; p_1 = i.xxxx * m\r\n" +
		"        dp4 r4.x, c6, r4                    ; p = c_6 <.> p_1\r\n" +
		"        dp4 r4.y, c7, r2                    ; n = c_7 <.> j\r\n" +
		"        dp4 r4.z, c7, r1                    ; o = c_7 <.> d\r\n" +
		"        mul r4.w, r4.y, r4.x                ; p_1 = n * p\r\n" +
		"        mov r5, c0                          ; p_2 = c_0\r\n" +
		"        mad r4.w, c4.w, r4.w, r5.y          ; q = magnitude * p_1 + p_2.y\r\n" +
		"        mov r5.z, c5.w                      ; p_0.z = height\r\n" +
		"        mov r5.y, r0.z                      ; p_0.y = f\r\n" +
		"        mov r5.x, r4.z                      ; p_0.x = o\r\n" +
		"        mov r6.z, v0.x                      ; p_1.z = u\r\n" +
		"        mov r6.xy, r4.w                     ; p_1.x = q, p_1.y = q\r\n" +
		"        mul r5.xyz, r5.xyz, r6.xyz          ; r = p_0 * p_1\r\n" +
		"        dp4 r5.w, c7, r3                    ; s = c_7 <.> m\r\n" +
		"        mul r6.w, r5.w, c3.w                ; p_1 = s * frequency\r\n" +
		"        mul r6.w, r4.y, r6.w                ; p_1 = n * p_1\r\n" +
		"        mul r6.w, c4.w, r6.w                ; p_1 = magnitude * p_1\r\n" +
		"        mul r6.w, r4.z, r6.w                ; p_2 = o * p_1\r\n" +
		"        mad r6.w, r4.w, r0.z, r6.w          ; p_1 = q * f + p_2\r\n" +
		"        mul r6.x, c1.w, r6.w                ; t.x = c_1.w * p_1\r\n" +
		"        mov r6.w, c3.w                      ; p_1 = frequency\r\n" +
		"        mul r6.w, c0.x, r6.w                ; p_1 = c_0.x * p_1\r\n" +
		"        mul r6.w, r5.w, r6.w                ; p_1 = s * p_1\r\n" +
		"        mul r6.w, r4.y, r6.w                ; p_1 = n * p_1\r\n" +
		"        mul r6.w, c4.w, r6.w                ; p_1 = magnitude * p_1\r\n" +
		"        mul r6.w, r0.z, r6.w                ; p_2 = f * p_1\r\n" +
		"        mul r7.x, r4.z, -c0.x               ; p_1 = o * -c_0.x\r\n" +
		"        mad r6.w, r4.w, r7.x, r6.w          ; p_1 = q * p_1 + p_2\r\n" +
		"        mul r6.y, c1.y, r6.w                ; t.y = c_1.y * p_1\r\n" +
		"        mov r6.z, c1.x                      ; t.z = c_1.x\r\n" +
		"        dp3 r5.w, r6.xyz, r6.xyz            ; p_0 = t <.> t\r\n" +
		"        rsq r5.w, r5.w                      ; p_0 = rsq p_0\r\n" +
		"        mul r6.xyz, r5.w, r6.xyz            ; y = p_0.xxx * t\r\n" +
		"        mul r8, r0.y, r2                    ; p_1 = e.xxxx * j\r\n" +
		"        dp4 r5.w, c6, r8                    ; p_0 = c_6 <.> p_1\r\n" +
		"        mul r5.w, r5.w, c3.w                ; p_1 = p_0 * frequency\r\n" +
		"        mul r5.w, r4.x, r5.w                ; p_1 = p * p_1\r\n" +
		"        mul r5.w, c4.w, r5.w                ; w = magnitude * p_1\r\n" +
		"        mul r7.x, r4.z, r5.w                ; p_1.x = o * w\r\n" +
		"        mul r7.y, r0.z, r5.w                ; p_1.y = f * w\r\n" +
		"        mov r7.z, c5.w                      ; p_1.z = height\r\n" +
		"        mov r8.z, c1.y                      ; p_0.z = c_1.y\r\n" +
		"        mov r8.xy, -c1.w                    ; p_0.x = -c_1.w, p_0.y = -c_1.w\r\n" +
		"        mul r7.xyz, r8.xyz, r7.xyz          ; x = p_0 * p_1\r\n" +
		"        dp3 r5.w, r7.xyz, r7.xyz            ; p_0 = x <.> x\r\n" +
		"        rsq r5.w, r5.w                      ; p_0 = rsq p_0\r\n" +
		"        mul r7.xyz, r5.w, r7.xyz            ; z = p_0.xxx * x\r\n" +
		"        mul r8.xyz, r7.yzx, r6.zxy          ; p_2 = z.yzx * y.zxy\r\n" +
		"        mad r6.xyz, -r6.yzx, r7.zxy, r8.xyz ; aa = -y.yzx * z.zxy + p_2\r\n" +
		"        dp3 r5.w, r6.xyz, c4.xyz            ; ba = aa <.> c_4.xyz\r\n" +
		"        mov r7.xyz, c12.xyz                 ; p_2 = eyePos\r\n" +
		"        mad r7.xyz, -c1.y, r5.xyz, r7.xyz   ; ca = -c_1.yyy * r + p_2\r\n" +
		"        dp3 r6.w, r7.xyz, r7.xyz            ; p_0 = ca <.> ca\r\n" +
		"        rsq r6.w, r6.w                      ; p_0 = rsq p_0\r\n" +
		"        mul r7.xyz, r6.w, r7.xyz            ; p_1 = p_0.xxx * ca\r\n" +
		"        mul r6.w, c2.w, r5.w                ; p_0 = c_2.w * ba\r\n" +
		"        mad r8.xyz, r6.w, r6.xyz, -c4.xyz   ; p_0 = p_0.xxx * aa - c_4.xyz\r\n" +
		"        dp3 r6.w, r8.xyz, r7.xyz            ; p_1 = p_0 <.> p_1\r\n" +
		"        max r6.w, c1.x, r6.w                ; p_0 = max (c_1.x) p_1\r\n" +
		"        log r6.w, r6.w                      ; p_0 = log p_0\r\n" +
		"        mul r6.w, r6.w, c1.z                ; p_0 = p_0 * c_1.z\r\n" +
		"        exp r6.w, r6.w                      ; p_1 = exp p_0\r\n" +
		"        mov r7, c2                          ; p_2 = c_2\r\n" +
		"        mad r7, c3.zzzx, r5.w, r7.xxxy      ; p_1 = c_3.zzzx * ba.xxxx + p_2.xxxy\r\n" +
		"        mul r7, c3.xyyx, r7                 ; p_2 = c_3.xyyx * p_1\r\n" +
		"        mad oD0, c2.zzzy, r6.w, r7          ; oD0 = c_2.zzzy * p_1.xxxx + p_2\r\n" +
			
		"        mul r7.xyz, c1.y, r5.xyz            ; da = c_1.yyy * r\r\n" +
		"        mov r6.w, c0.y                      ; ea.w = c_0.y\r\n" +
		"        mov r6.xyz, r7.xyz                  ; ea.x = da.x, ea.y = da.y, ea.z = da.z\r\n" +
		"        dp4 oPos.x, r6, c8                  ; oPos.x = ea <.> world_1\r\n" +
		"        dp4 oPos.y, r6, c9                  ; oPos.y = ea <.> world_2\r\n" +
		"        dp4 oPos.z, r6, c10                 ; oPos.z = ea <.> world_3\r\n" +
		"        dp4 oPos.w, r6, c11                 ; oPos.w = ea <.> world_4\r\n" +
		"    ")
	{}

	/// <summary>
	/// Each slot number here must match the c-register the shader reads. The three slider values
	/// sit in the w components of c3, c4 and c5 beside fixed data, so moving one means editing the
	/// shader's reads too. floats needs at least three entries; a shorter array throws
	/// IndexOutOfRangeException before any register is written.
	/// </summary>
	override public void SetConsts(Microsoft.DirectX.Direct3D.Device device,
			   Microsoft.DirectX.Vector4 world_1, 
			   Microsoft.DirectX.Vector4 world_2, 
			   Microsoft.DirectX.Vector4 world_3, 
			   Microsoft.DirectX.Vector4 world_4, 
			   Microsoft.DirectX.Vector3 eyePos,
			   float[] floats)
	{
		float frequency = floats[0];
		float magnitude = floats[1];
		float height = floats[2];
		
		// The numbers in the shader text's header are only comments; these calls supply what the
		// shader actually reads, including the range-reduction values in c0 and the series
		// coefficients in c6 and c7.
		device.SetVertexShaderConstant(0, new float[4] {6.28319f, 1.0f, 0.5f, 3.14159f});
		device.SetVertexShaderConstant(1, new float[4] {0.0f, 0.75f, 15.0f, 4.71239f});
		device.SetVertexShaderConstant(2, new float[4] {0.1f, 1.0f, 0.6f, 2.0f});
		device.SetVertexShaderConstant(3, new float[4] {1.0f, 0.0f, 0.4f, frequency});
		device.SetVertexShaderConstant(4, new float[4] {0.218218f, -0.872872f, 0.436436f, magnitude});
		device.SetVertexShaderConstant(5, new float[4] {-0.218218f, 0.872872f, -0.436436f, height});
		device.SetVertexShaderConstant(6, new float[4] {1.0f, -0.166667f, 0.00833333f, -0.000198413f});
		device.SetVertexShaderConstant(7, new float[4] {1.0f, -0.5f, 0.0416667f, -0.00138889f});
		
		// These rows are dotted with (scaled position, 1) to give oPos, and the shader applies no
		// other transform, so any view or projection has to be folded into them.
		device.SetVertexShaderConstant(8, new Microsoft.DirectX.Vector4[] {world_1});
		device.SetVertexShaderConstant(9, new Microsoft.DirectX.Vector4[] {world_2});
		device.SetVertexShaderConstant(10, new Microsoft.DirectX.Vector4[] {world_3});
		device.SetVertexShaderConstant(11, new Microsoft.DirectX.Vector4[] {world_4});

		// The shader subtracts 0.75·position from eyePos.xyz to get the direction used for the
		// highlight.
		device.SetVertexShaderConstant(12, new float[4]{eyePos.X, eyePos.Y, eyePos.Z, 0.0f});	
	}
	
	/// <summary>
	/// Builds this shader's window with its own sliders.
	/// </summary>
	public static System.Windows.Forms.Form MakeDemo()
	{
		string name = "EggcrateCylinder";
		// These count grid vertices in u and v. They are separate from the height slider, which
		// scales the cylinder's length along z.
		int width = 125;	// grid size in (u, v) vertices
		int height = 125;
		
		EggcrateCylinder shader = new EggcrateCylinder();
		VSlider[] sliders = new VSlider[3];
		// At frequency 0 both bump angles reduce to 0, giving cos = 1 and sin = 0, so q = 1 and
		// the surface is a plain cylinder. Magnitude 0 gives the same result.
		sliders[0] = new VSlider("frequency", 0.0f, 8.0f, 3.0f);
		sliders[1] = new VSlider("magnitude", 0.0f, 1.0f, 0.15f);
		sliders[2] = new VSlider("height", 0.0f, 10.0f, 3.0f);
		
		// The slider order (frequency, magnitude, height) is the same order in which SetConsts
		// reads floats[0], floats[1] and floats[2].
		return new Demo(name, width, height, shader, sliders);		
	}

	/// <summary>
	/// Windows Forms needs its UI thread in a single-threaded apartment.
	/// </summary>
	[System.STAThread()]
	static void Main()
	{
		// Application.Run blocks until the demo window closes.
		System.Windows.Forms.Application.Run(MakeDemo());
	}
 };
};
