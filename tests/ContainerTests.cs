/*
 * Checks the dependency container and two pieces of shared plumbing. IoC returns the instance
 * registered as a singleton, and a failed TinyIoC resolve names the type it could not build. An
 * unregistered concrete class is built anew on each resolve, with its constructor argument
 * resolved from the container. The file also reads SafeDictionary keys while another task writes
 * to it, and checks the indices and capacity of the quad index buffer. GameHost.Start sets up the
 * scope that the host-bound tests need, and it is disposed when each of those tests ends.
 */
using System.Linq;
using Millipede.Core;
using RALTAVIO;
using TinyIoC;
using Xunit;

namespace Millipede.Tests
{
    public class ContainerTests
    {
        [Fact]
        public void RegisteredInstanceComesBackAndUnregisteredInterfaceFails()
        {
            var fit = ScreenFit.FitToScreen(1024, 768, 960, 640, ScreenFit.ScreenFitStrategy.ScaleToFit);
            IoC.RegisterSingleton(fit);
            Assert.Same(fit, IoC.Resolve<ScreenFit>());

            // The resolve goes through TinyIoCContainer.Current directly, so the assertion is on
            // TinyIoC's own error message, which must carry the full name of the unresolved
            // interface.
            var error = Assert.Throws<TinyIoCResolutionException>(() => TinyIoCContainer.Current.Resolve<ITK421RenderWindow>());
            Assert.Contains("RALTAVIO.ITK421RenderWindow", error.Message);
        }

        [Fact]
        public void UnregisteredConcreteClassIsBuiltWithItsParameterResolved()
        {
            using (GameHost.Start())
            {
                var shaders = TinyIoCContainer.Current.Resolve<ShaderManager>();
                // Two resolves give two distinct objects, so the unregistered class is built on
                // each call and is not cached.
                Assert.NotSame(shaders, TinyIoCContainer.Current.Resolve<ShaderManager>());
                // The shaders load through the registered resource loader.
                Assert.NotNull(shaders.LoadEffect("Shader.vsh", "FSQ.fsh", true));
            }
        }

        [Fact]
        public void SafeDictionaryKeysCanBeReadWhileAnotherThreadChangesIt()
        {
            var dictionary = new SafeDictionary<int, object>();
            for (var i = 0; i < 1000; i++)
                dictionary[i] = i;
            var writer = System.Threading.Tasks.Task.Run(() =>
            {
                // Each step adds key i and removes key i − 1000, so the writer keeps 1000 keys
                // alive. Between the add and the remove there are 1001, which is why the reader
                // accepts either count.
                for (var i = 1000; i < 200000; i++)
                {
                    dictionary[i] = i;
                    dictionary.Remove(i - 1000);
                }
            });
            while (!writer.IsCompleted)
                Assert.InRange(dictionary.Keys.Count(key => key >= 0), 1000, 1001);
            writer.Wait();
        }

        class Indices : QuadBufferedIndexArray
        {
            /// <summary>
            /// The base gets 2, which allows two quads: the third InsertQuad returns false.
            /// </summary>
            public Indices() : base(2)
            {
            }

            /// <summary>
            /// Only the first BufferSize entries of content are in use, so the rest of the array is
            /// left out of the comparison.
            /// </summary>
            public ushort[] Values => content.Take(BufferSize).ToArray();
        }

        [Fact]
        public void IndexArrayIndexesTwoTrianglesOfEachQuad()
        {
            using (GameHost.Start())
            {
                var indices = new Indices();
                Assert.True(indices.InsertQuad());
                Assert.True(indices.InsertQuad());
                Assert.False(indices.InsertQuad());
                // Quad n uses vertices 4n to 4n+3, as triangles (4n, 4n+1, 4n+2) and (4n+2, 4n+1,
                // 4n+3). For n = 1 that gives 4, 5, 6 and 6, 5, 7.
                Assert.Equal(new ushort[] { 0, 1, 2, 2, 1, 3, 4, 5, 6, 6, 5, 7 }, indices.Values);
                indices.Reset();
                Assert.Equal(0, indices.BufferSize);
            }
        }
    }
}
