/*
 * Base for a demo shader: it holds vertex shader source text, and each subclass loads the four
 * matrix rows, the eye position and the slider values into device constants every frame.
 */
namespace Dravotec
{
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    public abstract class VShader
    {
        public readonly string ShaderCode;
        public VShader(string ShaderCode)
        {
            this.ShaderCode = ShaderCode;
        }
        public abstract void SetConsts(Device device, 
                              Vector4 world_1, Vector4 world_2, Vector4 world_3, Vector4 world_4,
                              Vector3 eyePos, float[] otherVals);
    }

}
