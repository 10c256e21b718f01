/*
 * Android renderer that backs TK421View with a TK421GLSurfaceView and links the two through
 * callbacks. OnElementChanged makes a new surface view for each new element and exposes its
 * RequestRender, OnPause and OnResume through the element. It also forwards the surface's
 * OnRender, OnCreated and OnCommanderCreated to the element's handlers. Dispose undoes that
 * wiring.
 */
using System;

using Android.Content;
using RALTAVIO;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using Millipede.Core;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Millipede.Droid.TK421View), typeof(Millipede.Droid.TK421ViewRenderer))]

namespace Millipede.Droid
{
	public class TK421ViewRenderer : ViewRenderer<TK421View, TK421GLSurfaceView>
	{
		TK421View tk421View;
		TK421GLSurfaceView tk421GlSurfaceView;

		readonly Logger logger = new Logger("TK421ViewRenderer", Logger.Levels.Verbose);

		public TK421ViewRenderer () : base()
		{
			logger.V("Constructed!");
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);

			// close down stuff
			tk421View.OnRender = null;
			// Clearing the element's callbacks drops the lambdas that point at this renderer's
			// surface view before that view is disposed.
			tk421View.OnCreated = null;
			tk421View.OnComannderCreated = null;
			tk421View.RequestRender = null;
			tk421View.OnPause = null;
			tk421View.OnResume = null;

			if (tk421GlSurfaceView != null) {
				tk421GlSurfaceView.Dispose ();
				tk421GlSurfaceView = null;
			}
		}

		protected override void OnElementChanged (ElementChangedEventArgs<TK421View> e)
		{
			base.OnElementChanged (e);

			if (e == null || e.NewElement == null) {
				return;
			}

			tk421View = e.NewElement;
			// Any previous surface view is disposed, so only the newest one is wired to the
			// element.
			if (tk421GlSurfaceView != null) {
				tk421GlSurfaceView.Dispose ();
			}
			tk421GlSurfaceView = new TK421GLSurfaceView (Android.App.Application.Context);

			tk421View.RequestRender = new Action (() => {
				tk421GlSurfaceView.RequestRender ();
			});

			tk421View.OnPause = new Action (() => {
				tk421GlSurfaceView.OnPause ();
			});

			tk421View.OnResume = new Action (() => {
				tk421GlSurfaceView.OnResume ();
			});

			// These lambdas read the element's handlers at call time, so handlers set after this
			// point are still picked up.
			tk421GlSurfaceView.OnRender = new Func<bool> (() => {
				return tk421View.OnRender ();
			});

			tk421GlSurfaceView.OnCreated = new Action (() => {
				tk421View.OnCreated ();
			});

			tk421GlSurfaceView.OnCommanderCreated = new Action (() => {
				tk421View.OnComannderCreated ();
			});
				
			SetNativeControl (tk421GlSurfaceView);
		}
	}
}
