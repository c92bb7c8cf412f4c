// Stand-in for the Xamarin.Forms.Platform.Android package: renderers that pair a Forms view with a native view.
using System;
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The element a renderer had and has now.</summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// Renders a Forms view with a native control, created when the first element is set; the
    /// control and the renderer keep whatever the renderer sets on them.
    /// </summary>
    public abstract class ViewRenderer<TElement, TNativeView> : ViewGroup
        where TElement : Xamarin.Forms.View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public TNativeView Control { get; private set; }

        /// <summary>Attaches the element, creating the native control the first time.</summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            if (Control == null)
            {
                Control = CreateNativeControl();
                Control.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected abstract TNativeView CreateNativeControl();

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }
}
