/*
 * Keeps the app's message names in one place. Each constant's value is its own name, and a sender
 * and its subscriber meet only when they use the same string.
 */
namespace Obbezo.WM.Classses
{
    /// <summary>
    /// Message names of the app (MessagingService and MessagingCenter).
    /// </summary>
    public static class MessageKeys
    {
        /// <summary>
        /// ErrorHandler sends "DisplayAlert" as a literal, so this value must stay unchanged.
        /// </summary>
        public const string DisplayAlert = "DisplayAlert";
        public const string DisplayAskInput = "DisplayAskInput";
        public const string DisplayBlockingQuestion = "DisplayBlockingQuestion";
        public const string DisplayQuestion = "DisplayQuestion";
        public const string DisplayToast = "DisplayToast";
        public const string SOPDespatchRefresh = "SOPDespatchRefresh";
        public const string SalesOrdersListRefresh = "SalesOrdersListRefresh";
        public const string ShowErrorDialog = "ShowErrorDialog";
        public const string WOWavePickListRefresh = "WOWavePickListRefresh";
    }
}
