/*
 * Shows a works-order operation in tabs. The constructor passes the operation to the view model,
 * binds the detail and history tabs to their own view-model parts, then starts loading without
 * waiting for it.
 */
using Plugin.Badge.Abstractions;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.WorksOrders;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionWOOperation : WMTabViewPage<ActionWOOperationVM>
    {
        public ActionWOOperationVM.Context Context
        {
            // Any tab other than the detail or history tab maps to TimeDetails.
            get => CurrentPage.Id == OperationDetailPage.Id ? ActionWOOperationVM.Context.Operation : 
                CurrentPage.Id == HistoryPage.Id ? ActionWOOperationVM.Context.History : ActionWOOperationVM.Context.TimeDetails;
        }

        public ActionWOOperation(Operation operation)
        {
            InitializeComponent();

            ViewModel.Operation.Op = operation;
            ViewModel.worksOrderLineID = operation.SiWorksOrderLineID;

            OperationDetailPage.BindingContext = ViewModel.Operation;
            HistoryPage.BindingContext = ViewModel.History;

            LoadData();
        }

        /// <summary>
        /// Because this is async void, the constructor returns before loading finishes.
        /// </summary>
        private async void LoadData()
        {
            await ViewModel.LoadData();
        }
    }
}
