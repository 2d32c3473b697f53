/*
 * Signature for a handler that takes an async action, loading text and an optional
 * TaskCompletionSource that defaults to null.
 */
using System;
using System.Threading.Tasks;

namespace Obbezo.WM.Models.Classes
{
    public delegate Task LoadActionHandler(Func<Task> action, string loadingText, TaskCompletionSource<bool> tcs = null);
}
