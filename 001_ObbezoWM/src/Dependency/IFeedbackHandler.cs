namespace Obbezo.WM.Dependency
{
    /// <summary>
    /// Platform-specific hook that opens the app's feedback dialog.
    /// </summary>
    public interface IFeedbackHandler
    {
        /// <summary>
        /// Shows the feedback dialog.
        /// </summary>
        void ShowFeedbackDialog();
    }
}
