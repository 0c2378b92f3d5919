// Stand-in for an open Acr.UserDialogs dialog: held until the host screen (or a test) answers it with a button or typed text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Acr.UserDialogs.Forms
{
    public class PendingDialog
    {
        readonly Func<string, bool> _answer;

        internal PendingDialog(string kind, string title, string message, IEnumerable<string> choices, Func<string, bool> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Choices = choices.Where(c => c != null).ToList();
            _answer = answer;
        }

        // Alert, Confirm, ActionSheet, Prompt or Progress.
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; internal set; }

        // The buttons; a prompt also takes any typed text as its answer.
        public IReadOnlyList<string> Choices { get; }

        // A prompt's prefilled text and input kind.
        public string Text { get; internal set; }

        public InputType InputType { get; internal set; }

        // Completes the dialog when the answer fits it; false leaves it open.
        public bool Answer(string buttonOrText)
        {
            if (!_answer(buttonOrText)) return false;
            UserDialogs.Release(this);
            return true;
        }

        internal string Choice(string answer)
        {
            return Choices.FirstOrDefault(c => string.Equals(c.Trim(), answer?.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
