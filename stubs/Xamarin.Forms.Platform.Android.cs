// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), which these
// machines lack: the renderer base classes that src/Millipede/Droid derives from, the attribute
// that exports a renderer, and the platform's call that makes the renderer exported for a view.
using System;
using System.Linq;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly global::Android.App.Activity activity = new global::Android.App.Activity();

        /// <summary>
        /// The activity that hosts the Forms pages.
        /// </summary>
        public static global::Android.Content.Context Context
        {
            get { return activity; }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        internal readonly Type view, renderer;

        /// <summary>
        /// As in Forms, handler is the element's type and target the renderer's.
        /// </summary>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            view = handler;
            renderer = target;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement newElement)
        {
            NewElement = newElement;
        }

        public TElement NewElement { get; private set; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(global::Android.App.Application.Context)
        {
        }

        public void SetElement(TElement element)
        {
            OnElementChanged(new ElementChangedEventArgs<TElement>(element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    public static class Platform
    {
        /// <summary>
        /// Makes the renderer that an assembly exports for the element's type and sets its element.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, global::Android.Content.Context context)
        {
            var export = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes(typeof(ExportRendererAttribute), false).Cast<ExportRendererAttribute>())
                .First(a => a.view == element.GetType());
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(export.renderer);
            renderer.SetElement(element);
            return renderer;
        }
    }
}
