using System;
using System.Linq;
using Xamarin.Forms;

namespace ralnelia.Effects
{
    /// <summary>
    /// Attached tooltip of a view. Setting HasTooltip to true adds the platform effect
    /// "ralnelia.TooltipEffect", which shows Text beside the view; false removes it. The pages
    /// re-show their tooltips by setting HasTooltip false and then true again.
    /// </summary>
    public static class TooltipEffect
    {
        public static readonly BindableProperty HasTooltipProperty =
            BindableProperty.CreateAttached("HasTooltip", typeof(bool), typeof(TooltipEffect), false, propertyChanged: OnHasTooltipChanged);

        public static readonly BindableProperty TextProperty =
            BindableProperty.CreateAttached("Text", typeof(string), typeof(TooltipEffect), null);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.CreateAttached("Position", typeof(TooltipPosition), typeof(TooltipEffect), TooltipPosition.Bottom);

        #region Shown

        /// <summary>
        /// The text of the tooltip shown last, for the host to show; null until one is shown.
        /// </summary>
        public static string Shown { get; private set; }

        /// <summary>
        /// Raised each time a tooltip is shown, also when its text equals the last one.
        /// </summary>
        public static event Action Changed;

        #endregion

        public static bool GetHasTooltip(this BindableObject view)
        {
            return (bool)view.GetValue(HasTooltipProperty);
        }

        public static void SetHasTooltip(this BindableObject view, bool value)
        {
            view.SetValue(HasTooltipProperty, value);
        }

        public static string GetText(BindableObject view)
        {
            return (string)view.GetValue(TextProperty);
        }

        public static void SetText(BindableObject view, string value)
        {
            view.SetValue(TextProperty, value);
        }

        public static TooltipPosition GetPosition(BindableObject view)
        {
            return (TooltipPosition)view.GetValue(PositionProperty);
        }

        public static void SetPosition(BindableObject view, TooltipPosition value)
        {
            view.SetValue(PositionProperty, value);
        }

        private static void OnHasTooltipChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element view))
            {
                return;
            }

            var effect = view.Effects.OfType<ControlTooltipEffect>().FirstOrDefault();
            if (!(bool)newValue)
            {
                if (effect != null)
                {
                    view.Effects.Remove(effect);
                }
                return;
            }

            if (effect == null)
            {
                view.Effects.Add(new ControlTooltipEffect());
            }

            // In XAML HasTooltip comes before Text, so loading a page shows nothing; a page's
            // tap handler re-applies the flag once Text is there.
            var text = GetText(view);
            if (!string.IsNullOrEmpty(text))
            {
                Shown = text;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// The routing effect that a platform resolves to its tooltip renderer.
        /// </summary>
        private class ControlTooltipEffect : RoutingEffect
        {
            public ControlTooltipEffect()
                : base("ralnelia.TooltipEffect")
            {
            }
        }
    }
}
