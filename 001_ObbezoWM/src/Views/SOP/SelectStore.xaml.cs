/*
 * Shows a list of stores for one SOP order return and leaves the choice to the view model. The
 * constructor copies the return ID and an optional async callback onto the view model, then starts
 * loading without waiting for it.
 */
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.ViewModels.Infrastructure;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.Views.SOP
{
    public partial class SelectStore : ViewPage<ViewModels.Infrastructure.SelectStoreVM>
    {
        long _sopOrderReturnId;
        public long SOPOrderReturnID
        {
            get { return _sopOrderReturnId; }
            set
            {
                // Setting the same ID again raises no change notification.
                if (_sopOrderReturnId == value)
                    return;
                _sopOrderReturnId = value;
                OnPropertyChanged();
            }
        }

        public SelectStore(long sOPOrderReturnID, Func<Store, Task<bool>> OnSelectStoreFunc = null)
        {
            try
            {
                InitializeComponent();

                SOPOrderReturnID = sOPOrderReturnID;

                ViewModel.SOPOrderReturnID = SOPOrderReturnID;
                ViewModel.OnStoreSelected = OnSelectStoreFunc;
                // LoadData is not awaited, so the constructor returns before loading finishes and
                // its catch never sees loading failures.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                // Clearing the selection on every appearance means returning to this page shows no
                // store highlighted.
                ListView.SelectedItem = null;
            }
            catch
            {
                throw;
            }
        }

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch
            {
                throw;
            }
        }
    }
}
