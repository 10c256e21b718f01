/*
 * Batches textured quads into one vertex and index buffer pair, drawing them in as few calls as it
 * can. RenderBufferedQuad appends each quad, but first flushes the batch when the texture changes,
 * when a custom shader is given, when switching back to the default shader, or when the vertex
 * buffer is full. Flush uploads the batch, binds the current texture to tex0, draws through the
 * target and resets both arrays. Clear drops pending data without drawing it.
 */
using System;
using OpenTK;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    public class QuadBuffer : IDisposable
    {
        private Shader defaultShader;
        private Shader currentShader;
        private Texture currentTexture;
        private BufferedRenderTarget target;
        private QuadBufferedVertexArray vertexArray;
        private QuadBufferedIndexArray indexArray;

        /// <summary>
        /// Diagnostic counters; Clear resets all of them except shaderSwapCount.
        /// </summary>
        private uint flushCount;
        private uint spaceFlushCount;
        private uint textureSwapCount;
        private uint shaderSwapCount;

        public QuadBuffer(BufferedRenderTarget target, Shader shader, int maxQuads)
        {
            this.target = target;
            this.defaultShader = shader;
            this.currentShader = defaultShader;

            vertexArray = BufferManager.Instance.CreateQuadBufferedVertexArray(maxQuads);
            indexArray = BufferManager.Instance.CreateQuadBufferedIndexArray(maxQuads);

            vertexArray.SetLayout(VertexAttribute.POSITION, 4, 0, 6);
            vertexArray.SetLayout(VertexAttribute.UV, 2, 4, 6);
        }

        public void Dispose()
        {
            ResourcePool.ReleaseResource(vertexArray);
            ResourcePool.ReleaseResource(indexArray);
        }

        public void Clear()
        {
            vertexArray.Reset();
            indexArray.Reset();
            textureSwapCount = flushCount = spaceFlushCount = 0;
        }

        public void Flush()
        {
            // Nothing is drawn until the first quad has set a texture.
            if (currentTexture == null)
                return;

            vertexArray.UpdateBuffer();
            indexArray.UpdateBuffer();
            currentShader.SetUniform("tex0", currentTexture);

            target.Render(vertexArray, indexArray, currentShader);

            vertexArray.Reset();
            indexArray.Reset();
            flushCount++;
        }

        public void RenderBufferedQuad(Texture texture, float[] quadVertices, Shader customShader = null)
        {
            if (currentTexture == null)
                currentTexture = texture;

            if (texture != currentTexture)
            {
                Flush();
                currentTexture = texture;
                textureSwapCount++;
            }

            // A custom shader forces a flush on every call, even when it is the current shader, so
            // each custom-shader quad is drawn on its own.
            if (customShader != null)
            {
                Flush();
                currentShader = customShader;
                shaderSwapCount++;
            }

            if (customShader == null && currentShader != defaultShader)
            {
                Flush();
                currentShader = defaultShader;
                shaderSwapCount++;
            }

            if (!vertexArray.HasSpaceFor(quadVertices.Length))
            {
                Flush();
                spaceFlushCount++;
            }

            vertexArray.InsertQuad(quadVertices);
            indexArray.InsertQuad();
        }
    }
}
