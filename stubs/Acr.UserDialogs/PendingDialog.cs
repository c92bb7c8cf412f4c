// Stand-in for the Acr.UserDialogs package: a shown dialog that waits for the host's answer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// A dialog on screen; the host reads it and calls Answer with one of the Choices.
    /// </summary>
    public class PendingDialog
    {
        readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PendingDialog(string kind, string title, string message, IReadOnlyList<string> choices)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Choices = choices;
        }

        /// <summary>
        /// "alert", "confirm" or "sheet".
        /// </summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Choices { get; }

        internal Task<string> Task => _answer.Task;

        public void Answer(string choice)
        {
            UserDialogs.Close(this);
            _answer.TrySetResult(choice);
        }
    }
}
