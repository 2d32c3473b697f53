/*
 * Builds a non-conformance task for a record and posts it to the data service. The caller sets
 * ForeignID, Summary and ModuleType before calling LoadData, because LoadData copies them into a
 * new NCTask together with the attribute list from the service and an assigned user read from
 * local settings. The save command posts that task. On success it raises OnCompletion and then
 * pops the page. Any error goes to the error handler instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.TCM;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.NonConformance
{
    public class NonConformanceVM : WHNavigationViewModel
    {
        /// <summary>
        /// Takes no arguments, so the task's source values have to be assigned through properties
        /// after creation.
        /// </summary>
        public delegate NonConformanceVM Factory();

        private long foreignID;
        private string summary = "";
        /// <summary>
        /// Copied into the task as its module type unless the caller replaces it before LoadData.
        /// </summary>
        private string moduleType = "PurchaseOrder";
        private NCTask nCTask;
        private List<ObbezoTCMAttribute> nCTaskData;
        /// <summary>
        /// Raised only after the post succeeds, and before the page is popped.
        /// </summary>
        public event EventHandler OnCompletion;

        public NonConformanceVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {

        }

        public long ForeignID
        {
            get => foreignID; set
            {
                if (foreignID == value)
                    return;
                foreignID = value;
                OnPropertyChanged();
            }
        }

        public string Summary
        {
            get => summary; set
            {
                if (String.Equals(summary, value, StringComparison.Ordinal))
                    return;
                summary = value;
                OnPropertyChanged();
            }
        }

        public string ModuleType
        {
            get => moduleType; set
            {
                if (String.Equals(moduleType, value, StringComparison.Ordinal))
                    return;
                moduleType = value;
                OnPropertyChanged();
            }
        }

        public NCTask NCTask
        {
            get => nCTask; set
            {
                if (object.Equals(nCTask, value))
                    return;
                nCTask = value;
                OnPropertyChanged();
            }
        }

        public List<ObbezoTCMAttribute> NCTaskData
        {
            get => nCTaskData; set
            {
                if (object.Equals(nCTaskData, value))
                    return;
                nCTaskData = value;
                OnPropertyChanged();
            }
        }

        public async Task LoadData()
        {
            await LoadAction(async () =>
            {

                // The setting must exist and hold a whole number, because a missing row or a
                // non-numeric value makes the parse below throw.
                var NCUserID = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "NCUserID", false);
                NCTaskData = await DataService.GetNCTaskData();
                // A fresh task is built on each load, and the properties are copied in at this
                // moment, so later changes to ForeignID, Summary or ModuleType do not reach
                // NCTask.
                NCTask = new NCTask();
                NCTask.AssignedUserID = long.Parse(NCUserID.Value);
                NCTask.DateSubmitted = DateTime.Now;
                NCTask.ModuleType = ModuleType;
                // Shares the same list reference as NCTaskData, so edits to its attribute entries
                // are seen by the posted task.
                NCTask.NCAttributeLists = NCTaskData;
                NCTask.ForeignID = ForeignID;
                NCTask.Summary = Summary;
            }, "Loading Non Conformance");

        }


        public ICommand OnSaveCommand
        {
            get
            {
                return new Command(async () => await OnContinue());
            }
        }

        private async Task OnContinue()
        {
            await LoadAction(async () =>
            {
                try
                {
                    var response = await DataService.PostNC(NCTask);
                    // Any entry keyed "Error" aborts the save, and the exception message is taken
                    // from the first entry of the response.
                    if (response.Any(a => a.Key == "Error"))
                        throw new Exception(response.FirstOrDefault().Value);
                    // Listeners are notified before the pop, while this view model is still the
                    // current page.
                    OnCompletion?.Invoke(this, new EventArgs());
                    await PopAsync();


                }
                catch (Exception e)
                {
                    // Because the pop is skipped on failure, the page stays open with the same
                    // task after the error is reported.
                    ErrorHandler.HandleError(e, "", false);
                }
            }, "Raising NC");
        }

    }
}
