using System;
using System.Linq;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models.JobCosting;
using Autofac;

using Obbezo.WM.ViewModels.Issue;
using Obbezo.WM.ViewModels;

namespace Obbezo.WM.Views.IssueReturn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BeginInternalIssue : ContentPage
    {

        /// <summary>
        /// The view model for the internal issue.
        /// </summary>
        BeginInternalIssueVM ViewModel;


        /// <summary>
        /// Sets up the form without a job.
        /// </summary>
        public BeginInternalIssue() : this(null)
        {
        }


        /// <summary>
        /// Sets up the form and creates the view model for the internal issue.
        /// </summary>
        /// <param name="oSiJcJob">A job to assign.  This can be null and will have no effect.</param>
        public BeginInternalIssue(SiJcJob oSiJcJob)
        {

            try
            {
                InitializeComponent();

                // The view model is created through the Autofac factory delegate, which takes the
                // job (possibly null).
                ViewModel = AppContainer.Container.Resolve<BeginInternalIssueVM.Factory>()(oSiJcJob);

                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        /// <summary>
        /// Constructor used by the selection screen.
        /// </summary>
        /// <param name="oSiJcJob">The job we are going to assign to the issue early on.</param>
        /// <param name="oSiJobPhase">The job phase we are going to assign to the issue early on.</param>
        /// <param name="oSiJobStage">The job stage we are going to assign to the issue early on.</param>
        /// <param name="oSiJobActivity">The job activity we are going to assign to the issue early on.</param>
        public BeginInternalIssue(SiJcJob oSiJcJob, SiJobPhase oSiJobPhase, SiJobStage oSiJobStage, SiJobActivity oSiJobActivity) : this(oSiJcJob)
        {
            try
            {
                // Runs after the chained constructor, so ViewModel is set unless its creation
                // failed. In that case these lines throw and the error goes to the handler.
                ViewModel.InternalIssueHeader.SiJobPhase = oSiJobPhase;
                ViewModel.InternalIssueHeader.SiJobStage = oSiJobStage;
                ViewModel.InternalIssueHeader.SiJobActivity = oSiJobActivity;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        /// <summary>
        /// Loads stock issue.
        /// </summary>
        async void LoadData()
        {
            try
            {
                // The constructor does not wait for this call. The load finishes later, after the
                // constructor has returned.
                await ViewModel.LoadData();
                
                // The binding context is assigned only after the data has loaded, so the bindings
                // never see the lists before they are filled.
                BindingContext = ViewModel;

                internalAreaPicker.ItemsSource = ViewModel.InternalAreas;
                internalAreaPicker.SelectedValue = ViewModel.InternalIssueHeader.InternalArea;
                // Sets the index as well as SelectedValue so the picker shows the header's current
                // area. IndexOf gives -1 when the area is not in the list, leaving nothing
                // selected.
                internalAreaPicker.SelectedIndex = ViewModel.InternalAreas.IndexOf(ViewModel.InternalIssueHeader.InternalArea);

                // Hooked up only after the initial selection is applied, so setting the starting
                // index does not write back into the header.
                internalAreaPicker.SelectedIndexChanged += InternalAreaPicker_SelectedIndexChanged;

                // With exactly one area it is chosen for the user. This runs after the handler is
                // attached, so the header's InternalArea is set to that area.
                if(ViewModel.InternalAreas.Count == 1)
                {
                    internalAreaPicker.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        /// <summary>
        /// Event receiver from when the internal area changes.
        /// </summary>
        /// <param name="sender">The object that is sending the event.</param>
        /// <param name="e">The event arguments of the event that is taking place.</param>
        void InternalAreaPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when the selection is cleared. Indexing with it throws, and
                // the error is passed to the handler.
                ViewModel.InternalIssueHeader.InternalArea = ViewModel.InternalAreas[internalAreaPicker.SelectedIndex];
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

    } // End of class
} // End of namespace
