// Stand-in for the Acr.UserDialogs package: alerts, confirms and sheets wait for the host; toast and loading are kept for it to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        static readonly object _lock = new object();
        static readonly List<PendingDialog> _open = new List<PendingDialog>();

        public static IUserDialogs Instance { get; } = new UserDialogsImplementation();

        /// <summary>
        /// The dialog on screen (the oldest unanswered one), or null.
        /// </summary>
        public static PendingDialog Pending
        {
            get
            {
                lock (_lock)
                {
                    return _open.FirstOrDefault();
                }
            }
        }

        public static string LastToast { get; private set; }

        public static bool IsLoading { get; private set; }

        public static string LoadingTitle { get; private set; }

        /// <summary>
        /// Raised whenever a dialog, the toast or the loading state changes.
        /// </summary>
        public static event Action Changed;

        static Task<string> Show(string kind, string title, string message, params string[] choices)
        {
            var dialog = new PendingDialog(kind, title, message, choices.Where(c => c != null).ToList());
            lock (_lock)
            {
                _open.Add(dialog);
            }
            Changed?.Invoke();
            return dialog.Task;
        }

        internal static void Close(PendingDialog dialog)
        {
            lock (_lock)
            {
                _open.Remove(dialog);
            }
            Changed?.Invoke();
        }

        class UserDialogsImplementation : IUserDialogs
        {
            public Task AlertAsync(string message, string title = null, string okText = null)
            {
                // Nothing is drawn here, unlike Acr.UserDialogs, which shows a native alert; the
                // returned task finishes only when the host calls Answer on the pending dialog.
                return Show("alert", title, message, okText ?? "OK");
            }

            public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
            {
                var ok = okText ?? "OK";
                return await Show("confirm", title, message, ok, cancelText ?? "Cancel") == ok;
            }

            public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
            {
                return Show("sheet", title, null, buttons.Concat(new[] { destructive, cancel }).ToArray());
            }

            public void Toast(string message, TimeSpan? duration = null)
            {
                // The duration is ignored and the message is only kept for the host, whereas the
                // library shows a toast on screen that closes by itself.
                LastToast = message;
                Changed?.Invoke();
            }

            public void ShowLoading(string title = null)
            {
                IsLoading = true;
                LoadingTitle = title;
                Changed?.Invoke();
            }

            public void HideLoading()
            {
                IsLoading = false;
                LoadingTitle = null;
                Changed?.Invoke();
            }
        }
    }
}
