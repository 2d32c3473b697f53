/*
 * Carries the type, title, text and display time of a toast, and the values are fixed at
 * construction.
 */
namespace Obbezo.WM.Classses
{
    /// <summary>
    /// Payload of the "DisplayToast" message.
    /// </summary>
    public class ToastRequest
    {
        public enum ToastType
        {
            Info,
            Success,
            Warning,
            Error
        }

        public ToastType Type { get; }
        public string Title { get; }
        public string Description { get; }
        public int DurationSeconds { get; }

        /// <summary>
        /// Without a duration, the toast stays for three seconds.
        /// </summary>
        public ToastRequest(ToastType type, string title, string description, int durationSeconds = 3)
        {
            Type = type;
            Title = title;
            Description = description;
            DurationSeconds = durationSeconds;
        }
    }
}
