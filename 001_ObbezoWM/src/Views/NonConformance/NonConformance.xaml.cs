using System;
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.TCM;
using Obbezo.WM.ViewModels.NonConformance;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.NonConformance
{
    /// <summary>
    /// Raises a non-conformance task against a record (foreignID of the given module type): the
    /// user fills the task's attributes and saves; onCompletion runs once the task is posted.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonConformance : ViewPage<NonConformanceVM>
    {
        public NonConformance(long foreignID, string title, string moduleType, Action onCompletion)
        {
            try
            {
                InitializeComponent();
                Title = title;
                ViewModel.ForeignID = foreignID;
                ViewModel.Summary = title;
                ViewModel.ModuleType = moduleType;
                if (onCompletion != null)
                    ViewModel.OnCompletion += (s, e) => onCompletion();
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// A list attribute takes the chosen list value as its text value.
        /// </summary>
        private void OnListValueSelected(object sender, EventArgs e)
        {
            if (sender is Picker picker && picker.SelectedItem is AttributeListValue value && picker.BindingContext is ObbezoTCMAttribute attribute)
                attribute.AttributeValue = value.ListValue;
        }
    }
}
