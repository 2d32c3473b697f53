/*
 * Popup showing an editable note prefilled with the given text. Save closes the popup and then
 * awaits the save callback with the edited text. Cancel closes it and then calls the cancel
 * callback.
 */
using Autofac;
using Rg.Plugins.Popup.Services;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    /// <summary>
    /// Popup for the despatch note of goods sent without boxes. It closes only through Save, which
    /// hands back the note, or Cancel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxDespatchNote
    {
        /// <summary>
        /// Awaited after the popup closes; it receives the note text as edited.
        /// </summary>
        private Func<string, Task> SaveAction;
        private Action CancelAction;

        public BoxDespatchNote(string note, Func<string, Task> saveAction, Action cancelAction)
        {
            InitializeComponent();
            NoteEntry.Text = note;
            SaveAction = saveAction;
            CancelAction = cancelAction;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The popup is removed before SaveAction runs, so a failure in the save reaches
                // the error handler after the popup has already gone.
                await PopupNavigation.Instance.PopAsync();
                await SaveAction(NoteEntry.Text);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
                // The callback runs only after the pop finishes; if the pop throws, CancelAction
                // is not called.
                CancelAction();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
