// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package: the ListView behaviour that loads more when the last row appears.
using System.Collections;

namespace Xamarin.Forms.Extended
{
    /// <summary>
    /// When the last row of the list appears, asks an <see cref="IInfiniteScrollLoader"/> items
    /// source for more. Takes the list's binding context, so that XAML can bind
    /// <see cref="IsLoadingMore"/>; no load starts while it is true.
    /// </summary>
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty IsLoadingMoreProperty =
            BindableProperty.Create(nameof(IsLoadingMore), typeof(bool), typeof(InfiniteScrollBehavior), false);

        private ListView _listView;

        public bool IsLoadingMore
        {
            get => (bool)GetValue(IsLoadingMoreProperty);
            set => SetValue(IsLoadingMoreProperty, value);
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            _listView = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnListViewBindingContextChanged;
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.BindingContextChanged -= OnListViewBindingContextChanged;
            bindable.ItemAppearing -= OnItemAppearing;
            _listView = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnListViewBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = _listView.BindingContext;
        }

        private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsLoadingMore || !(_listView.ItemsSource is IInfiniteScrollLoader loader) || !loader.CanLoadMore)
            {
                return;
            }
            if (_listView.ItemsSource is IList items && items.Count > 0 && Equals(items[items.Count - 1], e.Item))
            {
                await loader.LoadMoreAsync();
            }
        }
    }
}
