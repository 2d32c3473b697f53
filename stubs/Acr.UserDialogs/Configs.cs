// Stands in for Acr.UserDialogs' dialog settings and results.
using System;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Acr.UserDialogs names its decimal type DecimalNumber and has no Decimal, Numeric or
    /// IntegerKeyboard.
    /// </summary>
    public enum InputType { Default, Number, Decimal, Numeric, IntegerKeyboard }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public Action<bool> OnAction { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        // The value the entry starts with.
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; }
        public InputType InputType { get; set; }
        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }
}
