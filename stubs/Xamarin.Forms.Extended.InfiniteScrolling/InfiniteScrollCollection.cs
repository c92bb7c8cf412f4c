// Stand-in for the Xamarin.Forms.Extended.InfiniteScrolling package: a collection that loads its next page while OnCanLoadMore allows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    /// <summary>A list source that can load more items (what <see cref="InfiniteScrollBehavior"/> asks).</summary>
    public interface IInfiniteScrollLoader
    {
        bool CanLoadMore { get; }

        Task LoadMoreAsync();
    }

    /// <summary>A collection that appends the page <see cref="OnLoadMore"/> returns.</summary>
    public class InfiniteScrollCollection<T> : ObservableRangeCollection<T>, IInfiniteScrollLoader
    {
        private bool _isLoadingMore;

        /// <summary>Fetches the next page.</summary>
        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        /// <summary>Whether there is a next page (no function = always).</summary>
        public Func<bool> OnCanLoadMore { get; set; }

        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            private set
            {
                _isLoadingMore = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoadingMore)));
            }
        }

        public bool CanLoadMore => OnCanLoadMore?.Invoke() ?? true;

        /// <summary>Loads and appends the next page, unless one is loading or none is left.</summary>
        public async Task LoadMoreAsync()
        {
            if (IsLoadingMore || !CanLoadMore)
            {
                return;
            }
            IsLoadingMore = true;
            try
            {
                AddRange(await OnLoadMore());
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
    }
}
