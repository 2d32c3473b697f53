/*
 * Handles an exception with an optional action description and quiet flag, and returns a bool.
 */
using System;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IErrorHandler
    {
        bool HandleError(System.Exception ex, string actionThatFailed = "", bool quietly = false);
    }
}
