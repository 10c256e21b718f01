/*
 * Plain descriptions of shader attributes and uniforms, with typed uniform subclasses that hold a
 * CPU-side value and upload it in SetConstant. FromType picks the subclass for a GL uniform type:
 * a 4x4 float matrix, a 4-float vector or a 2D sampler. Any other type gets the base class, whose
 * SetConstant does nothing.
 */
using OpenTK;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    public class ShaderAttributeDefinition
    {
        public string Name = null;
        public int Location;
        public int Count = 0;
        public ActiveAttribType Type;
    }

    public class ShaderParameterDefinition
    {
        public string Name = null;
        public int Location;
        public int Size;
        public ActiveUniformType Type;
        public bool HasChanged;

        public virtual void SetConstant()
        {
        }

        public static ShaderParameterDefinition FromType(ActiveUniformType type)
        {
            switch (type)
            {
                case ActiveUniformType.FloatMat4:
                    return new MatrixParameter();
                case ActiveUniformType.FloatVec4:
                    return new VectorParameter();
                case ActiveUniformType.Sampler2D:
                    return new TextureParameter();
            }
            return new ShaderParameterDefinition();
        }
    }

    public class MatrixParameter : ShaderParameterDefinition
    {
        public Matrix4 Value;

        /// <summary>
        /// Uploads without transposing, then clears the flag so Shader.Bind skips this parameter
        /// until it is set again.
        /// </summary>
        public override void SetConstant()
        {
            TK421Helper.Verify(() => { GL.UniformMatrix4(Location, false, ref Value); });
            HasChanged = false;
        }
    }

    public class VectorParameter : ShaderParameterDefinition
    {
        public Vector4 Value;

        public override void SetConstant()
        {
            TK421Helper.Verify(() => { GL.Uniform4(Location, Value); });
            HasChanged = false;
        }
    }

    /// <summary>
    /// Has no SetConstant override; its texture is bound by Shader.BindSamplers.
    /// </summary>
    public class TextureParameter : ShaderParameterDefinition
    {
        public Texture Value;
        public int SamplerId;
    }
}
