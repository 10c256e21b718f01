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

            var error = Assert.Throws<TinyIoCResolutionException>(() => TinyIoCContainer.Current.Resolve<ITK421RenderWindow>());
            Assert.Contains("RALTAVIO.ITK421RenderWindow", error.Message);
        }
    }
}
