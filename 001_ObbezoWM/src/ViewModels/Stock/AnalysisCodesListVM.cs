/*
 * Shows a list of analysis code mappings that the caller hands in, rather than fetching them from
 * the data service: LoadDataInternal returns whatever the public AnalysisCodeMapping field holds,
 * so the caller must fill that field before data is loaded. BinItemSelection, PageTitle,
 * IsViewOnly and OnConfirmAction are bindable properties that raise PropertyChanged only when the
 * new value differs. Confirming passes the current bin item selection and that same list object
 * back through OnConfirmAction, and any exception is routed to the container's error handler.
 */
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Obbezo.WM.Models.Stock;
using System.Windows.Input;
using Autofac;

namespace Obbezo.WM.ViewModels.Stock
{
    public class AnalysisCodesListVM : WHListVM<AnalysisCodeMapping>
    {
        /// <summary>
        /// Set by the caller; it is both the source of the displayed items and the list handed to
        /// OnConfirmAction, so both see the same object.
        /// </summary>
        public List<AnalysisCodeMapping> AnalysisCodeMapping;

        private BinItemSelection _binItemSelection;
        public BinItemSelection BinItemSelection
        {
            get => _binItemSelection;
            set
            {
                // object.Equals treats the same instance, or two nulls, as unchanged, so no
                // notification is raised in that case.
                if (object.Equals(_binItemSelection, value)) return;
                _binItemSelection = value;
                OnPropertyChanged();
            }
        }


        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal)) return;
                _pageTitle = value;
                OnPropertyChanged();
            }
        }


        private bool _isViewOnly;
        public bool IsViewOnly
        {
            get => _isViewOnly;
            set
            {
                if (_isViewOnly == value) return;
                _isViewOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Receives the selection and the list when the user confirms; left null, confirming does
        /// nothing.
        /// </summary>
        private Action<BinItemSelection, List<AnalysisCodeMapping>> _onConfirmAction;
        public Action<BinItemSelection, List<AnalysisCodeMapping>> OnConfirmAction
        {
            get => _onConfirmAction;
            set
            {
                if (object.Equals(_onConfirmAction, value)) return;
                _onConfirmAction = value;
                OnPropertyChanged();
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Analysis Codes";
            }
        }

        public AnalysisCodesListVM(IWABDataService ds, IAsyncLocalRepository repo,  IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
            try
            {
                PropertyChanged += AnalysisCodesListVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }            
        }

        private void AnalysisCodesListVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        protected override async Task<IEnumerable<AnalysisCodeMapping>> LoadDataInternal()
        {
            try
            {
                // No lookup happens here: a null field yields a null result, the same as the catch
                // path below.
                return AnalysisCodeMapping;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            return null;
        }

        public override ICommand ItemSelectedCommand
            => new Command(() =>
            {
            });

        /// <summary>
        /// Expression-bodied, so each read of the property builds a new Command.
        /// </summary>
        public ICommand ConfirmCommand
            => new Command(async () =>
            {
                try
                {
                    // The null-conditional call makes confirm a no-op without a callback; an
                    // exception thrown inside the callback is caught and reported below.
                    OnConfirmAction?.Invoke(BinItemSelection, AnalysisCodeMapping);
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
            });
    }
}
