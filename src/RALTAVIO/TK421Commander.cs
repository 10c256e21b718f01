/*
 * Builds and drives the rendering side. The constructor wires the resource pool, shader, texture
 * and buffer managers, a library manager, and a render target whose view comes from the
 * container's ScreenFit, then creates the root display object. UpdateAnimation advances the whole
 * display tree from Root, and Render draws it inside the window's render callback.
 */
using Millipede.Core;
using OpenTK;
using TinyIoC;

namespace RALTAVIO
{
	public class TK421Commander
	{
    private readonly ITK421RenderWindow window;

		public TK421Commander(ITK421RenderWindow window)
		{
      var ioc = TinyIoCContainer.Current;

      this.window = window;
      // Screen is resolved first because the render target's view is built from it below.
      this.Screen = ioc.Resolve<Millipede.Core.ScreenFit>();

			var context = window.GetContext();
			ResourcePool.Initialise("RALTAVIO Base");
			EffectManager = ioc.Resolve<ShaderManager>();
      this.TextureManager = ioc.Resolve<TextureManager>();
			this.BufferManager = new BufferManager();

      var resourceLoader = ioc.Resolve<ITK421ResourceLoader>();
      // The loader gets the window's context before LibraryManager is constructed with it.
      resourceLoader.Context = context;

      this.LibraryManager = new LibraryManager(TextureManager, resourceLoader);

			this.RenderTarget = new BufferedRenderTarget();
      this.RenderTarget.View = this.Screen.CreateView();
			this.RenderTarget.InitialiseState();

			Root = new RootDisplayObject();
			Root.LocalTransform = Matrix4.Scale(1, 1, 1);
			// Moving Root by half the logical size puts its origin at a corner of the centred
			// projection; for 1024x768, Root sits at (-512, -384).
			Root.X = this.RenderTarget.View.ScreenDimensions.Width * -0.5f;
			Root.Y = this.RenderTarget.View.ScreenDimensions.Height * -0.5f;
		}

		public DisplayObject LoadFromTemplate(string template)
		{
			return LibraryManager.LoadFromTemplate(template);
		}

		public void UpdateAnimation()
		{
			Root.UpdateAnimation();
		}

		public void Render()
		{
      window.Render(() => 
      {
          ExternalRender();
      });
		}

    /// <summary>
    /// Runs the begin, draw and end steps directly, without the window wrapper, on the shared
    /// render target.
    /// </summary>
    public void ExternalRender() {
      RenderTarget.BeginRender(true);

      Root.Render(RenderTarget, false);

      RenderTarget.EndRender();
    }

    public Millipede.Core.ScreenFit Screen { get; set; }
		public RootDisplayObject Root { get; set; }
		public ShaderManager EffectManager { get; set; }
		public LibraryManager LibraryManager { get; set; }
		public TextureManager TextureManager { get; set; }
		public BufferManager BufferManager { get; set; }

    protected BufferedRenderTarget RenderTarget;
	}
}
