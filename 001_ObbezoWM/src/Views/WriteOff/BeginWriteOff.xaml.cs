/*
 * Loads the write-off view model after the page is built, then binds it and fills the category
 * picker with the header's current category selected. Picker changes are copied back into the
 * header's category.
 */
using System;
using Obbezo.WM.ViewModels.Issue;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.Views.WriteOff
{
    public partial class BeginWriteOff : ContentPage
    {
        BeginWriteOffVM ViewModel;

        public BeginWriteOff()
        {
            InitializeComponent();
            // Resolves a factory delegate from the container and calls it, so each page gets its
            // own view model.
            ViewModel = AppContainer.Container.Resolve<BeginWriteOffVM.Factory>()();
            LoadData();
        }

        /// <summary>
        /// Runs as async void from the constructor, so the page shows before loading finishes and
        /// binding happens later.
        /// </summary>
        private async void LoadData() {
            try
            {
                await ViewModel.LoadData();
                BindingContext = ViewModel;
                writeOffPicker.ItemsSource = ViewModel.WriteOffCategories;
                writeOffPicker.SelectedValue = ViewModel.WriteOffHeader.WriteOffCategory;
                // If the header's category is not in the list, IndexOf gives -1 and the picker
                // shows no selection.
                writeOffPicker.SelectedIndex = ViewModel.WriteOffCategories.IndexOf(ViewModel.WriteOffHeader.WriteOffCategory);
                // Subscribed only after the initial selection is set.
                writeOffPicker.SelectedIndexChanged += WriteOffPickerPicker_SelectedIndexChanged;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        void WriteOffPickerPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ViewModel.WriteOffHeader.WriteOffCategory = ViewModel.WriteOffCategories[writeOffPicker.SelectedIndex];
		}
    }
}
