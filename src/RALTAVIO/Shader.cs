/*
 * Wraps a linked GL program with its attribute and uniform descriptions, and keeps uniform values
 * on the CPU until the program is bound. The SetUniform methods store a value and flag it as
 * changed. Bind makes the program current, skipping the GL call when the static CurrentProgram
 * already matches, uploads only flagged parameters, and rebinds every texture sampler.
 * BindVertexAttributes matches the shader's attributes to a buffer's layout by name. Release
 * unbinds whatever program is current and deletes this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Millipede.Core;
using OpenTK;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    public class Shader : GLResource
    {
        private readonly List<ShaderAttributeDefinition> shaderAttributes;
        private List<ShaderParameterDefinition> shaderParameters;
        private List<ShaderParameterDefinition> customParameters;
        private int programRef;

        /// <summary>
        /// A value of -1 means no program is bound. The default of 0 differs from -1, so an unbind
        /// before any bind still issues the GL call.
        /// </summary>
        public static int CurrentProgram;

        public Shader(int newProgram, List<ShaderAttributeDefinition> shaderAttributes, List<ShaderParameterDefinition> shaderParameters)
        {
            this.shaderParameters = shaderParameters;
            this.shaderAttributes = shaderAttributes;
            programRef = newProgram;
        }

        public override void Release()
        {
            Bind(null);

            if (programRef != -1)
            {
                TK421Helper.Verify(() => { GL.DeleteProgram(programRef); });
            }
            programRef = -1;
        }

        public static void Bind(Shader effect)
        {
            if (effect != null)
            {
                if (CurrentProgram != effect.programRef)
                {
                    TK421Helper.Verify(() => { GL.UseProgram(CurrentProgram = effect.programRef); });
                }

                // MatrixParameter and VectorParameter clear HasChanged on upload. TextureParameter
                // does not override SetConstant, so its flag stays set; textures are applied by
                // BindSamplers instead.
                foreach (var parameter in effect.shaderParameters.Where(i => i.HasChanged))
                {
                    parameter.SetConstant();
                }
                // Samplers are rebound on every Bind call, even when the program was already
                // current.
                effect.BindSamplers();  
            }
            else if (effect == null && CurrentProgram != -1)
            {
                TK421Helper.Verify(() => { GL.UseProgram(0); });
                CurrentProgram = -1;
            }
        }

        /// <summary>
        /// Assigns texture units in the order the parameters appear: the first sampler gets unit 0,
        /// the second unit 1, and so on. The last unit set stays the active texture afterwards.
        /// </summary>
        public void BindSamplers()
        {
            var textures = shaderParameters.OfType<TextureParameter>();
            int samplerId = 0;

            foreach (var param in textures)
            {
                GL.Uniform1(param.Location, samplerId);
                TextureUnit textureUnit = (TextureUnit)((uint)TextureUnit.Texture0 + samplerId);
                GL.ActiveTexture(textureUnit);
                Texture.Bind(param.Value, samplerId);
                ++samplerId;    // increment for next param
            }
        }

        /// <summary>
        /// The buffer must already be bound, because glVertexAttribPointer reads the current
        /// array-buffer binding and this method does not bind it. Offsets and strides are stored in
        /// floats and converted to bytes: an Offset of 3 and a Stride of 5 become byte offset 12
        /// and stride 20.
        /// </summary>
        public static void BindVertexAttributes(Shader effect, ArrayBuffer buffer)
        {
            if (effect != null)
            {
                foreach (var defn in effect.shaderAttributes)
                {
                    var attribLocation = defn.Location;

                    // The buffer compares the lower-cased name of its layout enum value with the
                    // shader name, case-sensitively, so shader attribute names must be lower case
                    // to match.
                    var attrib = buffer.FindAttribute(defn.Name);

                    if (attrib != null)
                    {
                        // A size mismatch only logs a warning; the buffer's own Count is still
                        // passed to GL.
                        if (defn.Count != attrib.Count)
                        {
                            Logger.Warn("RALTAVIO", $"Shader attribute size mismatch: shader attribute '{defn.Name}' is size {defn.Count}, vertex buffer has size {attrib.Count}");
                        }
                        IntPtr attribOffset = attrib.Offset <= 0 ? IntPtr.Zero : new IntPtr(sizeof(float) * attrib.Offset);

                        GL.VertexAttribPointer(attribLocation, attrib.Count, VertexAttribPointerType.Float, false, sizeof(float) * attrib.Stride, attribOffset);
                        GL.EnableVertexAttribArray(attribLocation);
                    }
                    else
                    {
                        Logger.Warn("RALTAVIO", $"Shader is expecting attribute '{defn.Name}', but specified buffer doesn't contain one.");
                    }
                }
            }
        }

        public bool HasUniform(string name)
        {
            return FindParameter(name) != null;
        }

        public void SetUniform(string name, Matrix4 value)
        {
            // The warning also fires when the name exists but belongs to a parameter that is not a
            // matrix.
            if (FindParameter(name) is MatrixParameter param)
            {
                param.Value = value;
                param.HasChanged = true;
            }
            else
            {
                Logger.Warn("RALTAVIO", $"Attempted to set a shader parameter that does not exist: {name}");
            }
        }

        public void SetUniform(string name, Texture texture)
        {
            // Unlike the other overloads, this one does nothing and logs nothing when the name is
            // missing or has the wrong type.
            if (FindParameter(name) is TextureParameter param)
            {
                param.Value = texture;
                param.HasChanged = true;
            }
        }

        public void SetUniform(string name, Vector4 value)
        {
            if (FindParameter(name) is VectorParameter param)
            {
                param.Value = value;
                param.HasChanged = true;
            }
            else
            {
                Logger.Warn("RALTAVIO", $"Attempted to set a shader parameter that does not exist: {name}");
            }
        }

        public ShaderParameterDefinition FindParameter(string name)
        {
            // Uses an exact, case-sensitive match and returns the first match, or null when there
            // is none.
            return shaderParameters.FirstOrDefault(delegate(ShaderParameterDefinition param)
                {
                    return param.Name.Equals(name);
                });
        }

        public ShaderAttributeDefinition FindAttribute(string name)
        {
            return shaderAttributes.FirstOrDefault(delegate (ShaderAttributeDefinition attrib)
                {
                    return attrib.Name.Equals(name);
                });
        }

        public bool NeedsUpdate => shaderParameters.Any(i => i.HasChanged);
    }
}
