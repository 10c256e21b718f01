/*
 * Builds GL shader programs from a vertex resource and a fragment resource, and caches them in
 * ResourcePool under the identifier "vertex, fragment". LoadEffect drives the sequence: load and
 * preprocess the vertex source, compile it, then load and compile the fragment source. It then
 * links both into a program, reads back the active attributes and uniforms, and detaches and
 * deletes the shader objects before wrapping the program in a Shader. Each checked failure logs,
 * deletes the GL objects that exist at that point, and throws.
 */
using Millipede.Core;
using OpenTK;
using OpenTK.Graphics.ES20;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALTAVIO
{
	public class ShaderManager
	{
		public static ShaderManager Instance;
        private ITK421ResourceLoader platformLoader;

        public ShaderManager(ITK421ResourceLoader platformLoader)
        {
            this.platformLoader = platformLoader;
            ShaderManager.Instance = this;
        }

        public Shader LoadEffect(string vertexResource, string fragmentResource, bool forceReload = false)
		{
			var identifier = vertexResource + ", " + fragmentResource;

            // forceReload skips only the cache check; the new Shader is still added to
            // ResourcePool under the same identifier.
            if (!forceReload)
            {
                var current = ResourcePool.GetResource<Shader>(identifier);
                if (current != null)
                    return current;
            }

            int program;
            int vertexShaderHandle, pixelShaderHandle;

            var vrt = platformLoader.LoadStringResource(vertexResource);
            // A null or empty source counts as a load failure, and it is detected before any GL
            // object is created.
            if (string.IsNullOrEmpty(vrt))
            {
                Logger.Error("RALTAVIO", string.Format("Failed to load shader: {0}", vertexResource));
                throw new Exception("Failed to load shader");
            }

            // Only the vertex source goes through include expansion here.
            vrt = this.PreprocessShader(vrt);

            if (!CompileShader(ShaderType.VertexShader, vrt, out vertexShaderHandle))
            {
                Logger.Error("RALTAVIO", "Failed to compile vertex shader");
                throw new Exception("Failed to compile vertex shader");
            }


            var frg = platformLoader.LoadStringResource(fragmentResource);
            if (string.IsNullOrEmpty(frg))
            {
                Logger.Error("RALTAVIO", string.Format("Failed to load shader: {0}", fragmentResource));
                GL.DeleteShader(vertexShaderHandle);
                throw new Exception("Failed to load shader");
            }

            // If this fails, the already compiled vertex shader is deleted before throwing.
            if (!CompileShader(ShaderType.FragmentShader, frg, out pixelShaderHandle))
            {
                Logger.Error("RALTAVIO", "Failed to compile fragment shader");
                GL.DeleteShader(vertexShaderHandle);
                throw new Exception("Failed to compile fragment shader");
            }

            program = GL.CreateProgram();
            GL.AttachShader(program, vertexShaderHandle);
            GL.AttachShader(program, pixelShaderHandle);

            if (!LinkProgram(program))
            {
                if (vertexShaderHandle != 0)
                {
                    GL.DeleteShader(vertexShaderHandle);
                }
                if (pixelShaderHandle != 0)
                {
                    GL.DeleteShader(pixelShaderHandle);
                }
                if (program != 0)
                {
                    GL.DeleteProgram(program);
                    program = 0;
                }

                Logger.Error("RALTAVIO", string.Format("Failed to link program: {0:x}", program));
                throw new Exception("Failed to compile fragment shader");
            }

            // Active attributes and uniforms are only reported for a successfully linked program,
            // so reflection follows the link check.
            var attributes = BindAttributes(program);
            var parameters = BindParameters(program);

            // A linked program keeps its executable after its shader objects are detached and
            // deleted, so the handles are freed here instead of living as long as the program.
            if (vertexShaderHandle != 0)
            {
                GL.DetachShader(program, vertexShaderHandle);
                GL.DeleteShader(vertexShaderHandle);
            }

            if (pixelShaderHandle != 0)
            {
                GL.DetachShader(program, pixelShaderHandle);
                GL.DeleteShader(pixelShaderHandle);
            }

            var shader = new Shader(program, attributes, parameters) { Description = identifier, Identifier = identifier };
            ResourcePool.AddResource(shader);

            return shader;
        }

		private string PreprocessShader(string inputShader)
		{
			// Lines are split on \n only. A directive must start the line with no leading
			// whitespace, and case is ignored. For #include "common.glsl", the quotes are removed
			// and the rest trimmed, leaving common.glsl; Trim also drops a trailing \r.
			var split = inputShader.Split(new String[]{"\n"}, StringSplitOptions.None);
			var includes = split.Where(line => line.StartsWith("#include", StringComparison.CurrentCultureIgnoreCase));
			// The directive lines come from the original text, so directives inside inserted
			// content are not expanded. Replace swaps every occurrence of an identical directive
			// line at once.
			foreach(var include in includes)
			{
				// 1. Parse out the name of the file
				var fileName = include.Substring("#include".Length).Replace("\"", string.Empty).Trim();

				// 2. Load the file
				var content = platformLoader.LoadStringResource(fileName);

				// 3. Replace the include directive with the content
				inputShader = inputShader.Replace(include, content);
			}

			return inputShader;
		}

		private bool CompileShader(ShaderType type, string src, out int shader)
		{
			// On a failed compile this method deletes the shader object itself, so callers clean
			// up only handles from earlier successful steps.
			shader = GL.CreateShader(type);
			GL.ShaderSource(shader, src);
			GL.CompileShader(shader);

			int result = 0;
			GL.GetShader(shader, ShaderParameter.CompileStatus, out result);
			if (result == 0)
			{
				GL.DeleteShader(shader);
				return false;
			}

			return true;
		}

		private bool LinkProgram(int prog)
		{
			var result = 0;

			GL.LinkProgram(prog);
			GL.GetProgram(prog, ProgramParameter.LinkStatus, out result);

			if (result == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Returns the float component count for an attribute type, such as 16 for a 4x4 matrix;
		/// any type not listed gives 0.
		/// </summary>
		private int GetAttributeSize(ActiveAttribType type)
		{
			var size = 0;

			switch (type)
			{
				case ActiveAttribType.Float:
					size = 1;
					break;
				case ActiveAttribType.FloatVec2:
					size = 2;
					break;
				case ActiveAttribType.FloatVec3:
					size = 3;
					break;
				case ActiveAttribType.FloatVec4:
					size = 4;
					break;
				case ActiveAttribType.FloatMat2:
					size = 4;
					break;
				case ActiveAttribType.FloatMat3:
					size = 9;
					break;
				case ActiveAttribType.FloatMat4:
					size = 16;
					break;
			}

			return size;
		}

        private List<ShaderAttributeDefinition> BindAttributes(int program)
        {
            var attribList = new List<ShaderAttributeDefinition>();

            int attributeCount;
            GL.GetProgram(program, ProgramParameter.ActiveAttributes, out attributeCount);

            for (var i = 0; i < attributeCount; i++)
            {
                var size = 0;
                ActiveAttribType attribType;

                var attribName = GL.GetActiveAttrib(program, i, out size, out attribType);
                // The location is looked up by name because the index used to enumerate active
                // attributes is not their binding location.
                var pos = GL.GetAttribLocation(program, attribName);

                attribList.Add(new ShaderAttributeDefinition()
                {
                    Name = attribName,
                    Count = GetAttributeSize(attribType),
                    Type = attribType,
                    Location = pos
                });
            }

            return attribList;
        }

        /// <summary>
        /// Lists every active uniform; Size receives the array size reported by GetActiveUniform,
        /// 1 for a uniform that is not an array.
        /// </summary>
        private List<ShaderParameterDefinition> BindParameters(int program)
        {
            var paramList = new List<ShaderParameterDefinition>();

            int uniformCount;
            GL.GetProgram(program, ProgramParameter.ActiveUniforms, out uniformCount);

            for (var i = 0; i < uniformCount; i++)
            {
                var size = 0;
                ActiveUniformType paramType;

                var paramName = GL.GetActiveUniform(program, i, out size, out paramType);
                var pos = GL.GetUniformLocation(program, paramName);

                var param = ShaderParameterDefinition.FromType(paramType);
                param.Name = paramName;
                param.Location = pos;
                param.Size = size;
                param.Type = paramType;

                paramList.Add(param);
            }

            return paramList;
        }
    }
}
