/*
 * Builds the Autofac dependency-injection container for the app. CreateContainer runs
 * RegisterInterfaces first, then RegisterDependencies, on one ContainerBuilder and then builds it.
 * Both steps are virtual, so a subclass can swap or add registrations before the build. Interface
 * mappings marked SingleInstance give every consumer the same shared object for the container's
 * lifetime. The factories, coordinators and view models are registered as themselves with
 * Autofac's default lifetime, so each resolve makes a fresh instance whose constructor
 * dependencies come from these registrations.
 */
using System;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Factories;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Web;
using Obbezo.WM.ViewModels.Infrastructure;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.ViewModels.StockTransfer;
using Obbezo.WM.ViewModels.Transfer;
using Obbezo.WM.ViewModels.WorksOrders;
using Obbezo.WM.SQLite;
using Obbezo.WM.ViewModels.JobCosting;
using Obbezo.WM.ViewModels.Issue;
using Obbezo.WM.ViewModels.Kitting;
using Obbezo.WM.ViewModels.POP;
using Obbezo.WM.ViewModels.NonConformance;
using Obbezo.WM.ViewModels.SOP;
using Obbezo.WM.ViewModels.WO;
using Obbezo.WM.ViewModels.Hire;

namespace Obbezo.WM
{
    /// <summary>
    /// Has no fields, so the only state it produces is the container returned from CreateContainer.
    /// </summary>
    public class AppSetup
    {
        /// <summary>
        /// Each call makes a new builder and a new, independent container, so the singletons
        /// registered below are single only within one returned container; calling this twice
        /// yields two separate sets of shared services.
        /// </summary>
        public IContainer CreateContainer()
        {
            var cb = new ContainerBuilder();
            // Both registration steps must run before Build, because registrations made on the
            // builder after Build never reach the returned container.
            RegisterInterfaces(cb);
            RegisterDependencies(cb);
            return cb.Build();
        }

        /// <summary>
        /// Maps each service interface to its implementation, so consumers ask for the interface
        /// and never name the concrete class; an override can register substitutes, such as a
        /// different IWABDataService, instead of calling this base version.
        /// </summary>
        protected virtual void RegisterInterfaces(ContainerBuilder cb)
        {
            // No lifetime is given, so Autofac's default applies: each component that asks for
            // IWABDataService gets its own RestService instance, unlike the singletons below.
            cb.RegisterType<RestService>().As<IWABDataService>();
            cb.RegisterType<StockItemCoordinator>().As<IStockItemCoordinator>();
            // SingleInstance makes Autofac create one ErrorHandler on first resolve and hand that
            // same object to every later consumer in this container, so any state it holds is
            // shared by all view models that take it.
            cb.RegisterType<ErrorHandler>().As<IErrorHandler>().SingleInstance();
            cb.RegisterType<PickCoordinator>().As<IPickCoordinator>().SingleInstance();
            cb.RegisterType<AppDataCoordinator>().As<IAppDataCoordinator>().SingleInstance();
            cb.RegisterType<BarcodeService>().As<IBarcodeService>().SingleInstance();
            // The local SQLite repository is also a singleton, so all consumers work through one
            // repository object rather than each getting its own.
            cb.RegisterType<WHM_SQLLiteRepository>().As<IAsyncLocalRepository>().SingleInstance();
            cb.RegisterType<SoundPlayer>().As<ISoundPlayer>().SingleInstance();
        }

        /// <summary>
        /// Registers concrete classes as themselves, so they are resolved by class name; their
        /// constructor parameters are filled from the interface registrations above and from each
        /// other. An override can add pages or replace the set.
        /// </summary>
        protected virtual void RegisterDependencies(ContainerBuilder cb)
        {
            // Default lifetime: every resolve of LoginCoordinator builds a new one.
            cb.RegisterType<LoginCoordinator>();

            // Factories are resolved per use like the view models, but any singleton services they
            // take are still the shared instances.
            cb.RegisterType<SerialPopupFactory>();    
            cb.RegisterType<TransferStockPageFactory>();

            // View models use the default lifetime, so opening a page twice resolves two separate
            // view models, and no screen state carries over between them.
            cb.RegisterType<ImmediateIssueVM>();
            cb.RegisterType<ImmediateWriteOffVM>();
            cb.RegisterType<InspectItemVM>();
            cb.RegisterType<WavePickSOPSelectionVM>();
            cb.RegisterType<SOPsToDespatchVM>();
            cb.RegisterType<BeginInternalIssueVM>();
            cb.RegisterType<SelectPhaseStageActivityVM>();
            cb.RegisterType<BeginWriteOffVM>();
            cb.RegisterType<EnterQuantityVM>();
            cb.RegisterType<SerialRequiredListVM>();
            cb.RegisterType<SerialRequiredScanVM>();
            cb.RegisterType<SelectSerialsVM>();
            cb.RegisterType<BluetoothDevicesVM>();
            cb.RegisterType<LoginPageVM>();
            cb.RegisterType<SelectServerVM>();
            cb.RegisterType<MainMenuVM>();
            cb.RegisterType<VersionVM>();
            cb.RegisterType<PrintServiceStatusVM>();
            cb.RegisterType<BarcodeScanTestsVM>();
            cb.RegisterType<BarcodeSearchVM>();
            cb.RegisterType<SelectWarehouseVM>();
            cb.RegisterType<SetDefaultPrintersVM>();
            cb.RegisterType<WeighingScaleSettingsVM>();
            cb.RegisterType<DisplaySettingsVM>();
            cb.RegisterType<SettingsVM>();
            cb.RegisterType<SelectJobVM>();
            cb.RegisterType<SelectProjectHeaderVM>();
            cb.RegisterType<KitSelectionVM>();
            cb.RegisterType<BuildKitVM>();
            cb.RegisterType<DisassembleStockItemVM>();
            cb.RegisterType<POSelectionVM>();
            cb.RegisterType<ReceivePOVM>();
            cb.RegisterType<ContainerSelectionVM>();
            cb.RegisterType<ReceiveContainerVM>();
            cb.RegisterType<NonConformanceVM>();
            cb.RegisterType<RenlelinCourierOptionsVM>();
            cb.RegisterType<SOPFilterVM>();
            cb.RegisterType<StockTransferFilterVM>();
            cb.RegisterType<PreAllocationsVM>();
            cb.RegisterType<SOPSelectionVM>();
            cb.RegisterType<SOPQuantityInWhichTotesVM>();
            cb.RegisterType<WaveInfoVM>();
            cb.RegisterType<TiltedWavePickSOPSelectionVM>();
            cb.RegisterType<TiltedWaveSelectionVM>();
            cb.RegisterType<WaveSelectionVM>();
            cb.RegisterType<CreateNewWaveVM>();
            cb.RegisterType<AddStockVM>();
            cb.RegisterType<ChangeBinVM>();
            cb.RegisterType<PickItemVM>();
            cb.RegisterType<BoxSelectionVM>();
            cb.RegisterType<DespatchBoxVM>();
            cb.RegisterType<SuggestedPalletListVM>();
            cb.RegisterType<ConfirmSOBoxLabelPrintingVM>();
            cb.RegisterType<TransferStockGroupedVM>();
            cb.RegisterType<LoadingVM>();
            cb.RegisterType<SOPDespatchPackagesVM>();
            cb.RegisterType<TransferStockAllocationsVM>(); 
            cb.RegisterType<SelectStockAdvancedVM>();
            cb.RegisterType<SelectBinItemSelectionVM>();
            cb.RegisterType<SelectTargetBinsVM>();
            cb.RegisterType<SelectStockItemVM>();
            cb.RegisterType<MoveToSummaryVM>();
            cb.RegisterType<StocktakeBinListVM>();
            cb.RegisterType<StocktakeItemListVM>();
            cb.RegisterType<DynamicStocktakeBinListVM>();
            cb.RegisterType<DynamicStocktakeItemListVM>();
            cb.RegisterType<TraceableComponentListVM>();
            cb.RegisterType<StockAttributeListVM>();
            cb.RegisterType<AmendShippingContainerContentsVM>();
            cb.RegisterType<StocktakeListVM>();
            cb.RegisterType<DynamicStocktakeListVM>();
            cb.RegisterType<WorksOrderListVM>();
            cb.RegisterType<WorksOrderLinesVM>();
            cb.RegisterType<TraceableComponentListVM>();
            cb.RegisterType<ActionWorksOrderVM>();
            cb.RegisterType<BinAndStockSelectionVM>();           
            cb.RegisterType<AmendWOFIVM>();
            cb.RegisterType<AllocatedWorksOrderLinesVM>();
            cb.RegisterType<PickedWorksOrderLinesVM>();
            cb.RegisterType<IssuedWorksOrderLinesVM>();
            cb.RegisterType<WorksOrderFinishedItemsVM>();
            cb.RegisterType<AllocatedKitLinesVM>();
            cb.RegisterType<PickedKitLinesVM>();
            cb.RegisterType<DespatchSOPVM>();
            cb.RegisterType<SelectStoreVM>();
            cb.RegisterType<TotePackSelectionVM>();
            cb.RegisterType<DespatchSOPToPickVM>();
            cb.RegisterType<DespatchSOPPickedVM>();
            cb.RegisterType<WOWaveToPickVM>();
            cb.RegisterType<SOPInformationVM>();

            //Database 
            cb.Register(c => Models.Context.AppContext.Instance);

            cb.RegisterType<ConfirmLabelPrintingVM>();
            cb.RegisterType<ViewStockItemImageVM>();
            cb.RegisterType<DespatchStockTransfersListVM>();
            cb.RegisterType<DespatchStockTransferVM>();
            cb.RegisterType<DespatchStockTransferToPackVM>();
            cb.RegisterType<StockTransferInfoVM>();
            cb.RegisterType<TransfersListVM>();
            cb.RegisterType<WavePutAwayItemsListVM>();
            cb.RegisterType<ShippingContainerContentsVM>();
            cb.RegisterType<TransferVM>();
            cb.RegisterType<ReceiveStockTransferVM>();
            cb.RegisterType<ReceiveStockTransferReceiveVM>();
            cb.RegisterType<ReceiveStockTransferSelectionVM>();
            cb.RegisterType<StockTransferInfoVM>();
            cb.RegisterType<AddEditStockTransferVM>();
            cb.RegisterType<AddEditStockTransferInfoVM>();
            cb.RegisterType<AddEditStockTransferItemsVM>();
            cb.RegisterType<OperationsVM>();
            cb.RegisterType<SelectPOLineVM>();
            cb.RegisterType<StockItemInfoVM>();
            cb.RegisterType<StockItemLocationsVM>();
            cb.RegisterType<ViewBatchSerialNumbersVM>();
            cb.RegisterType<StockOnOrderVM>();
            cb.RegisterType<StockTraceablesVM>();
            cb.RegisterType<TraceableItemInfoVM>();
            cb.RegisterType<TraceableItemLocationsVM>();
            cb.RegisterType<SelectSingleBinVM>();
            cb.RegisterType<SOPReturnSelectionVM>();
            cb.RegisterType<ReceiveSOPReturnVM>();
            cb.RegisterType<SerialErrorListVM>();
            cb.RegisterType<POReturnSelectionVM>();
            cb.RegisterType<DespatchPOReturnVM>();
            cb.RegisterType<ActionWOOperationVM>();
            cb.RegisterType<OperationDetailVM>();
            // Nested view model classes are separate types to Autofac and need their own
            // registration; registering ActionWOOperationVM does not make them resolvable.
            cb.RegisterType<ActionWOOperationVM.OperationDetailsVM>();
            cb.RegisterType<ActionWOOperationVM.TransactionDetailsVM>();
            cb.RegisterType<TransferStockVM>();
            cb.RegisterType<ReplenishmentSelectionVM>();
            cb.RegisterType<ReplenishmentItemsVM>();
            cb.RegisterType<ReplenishmentItemsToPickVM>();
            cb.RegisterType<ReplenishmentItemsToPutAwayVM>();  
            cb.RegisterType<NFCSetupVM>();       
            cb.RegisterType<BoxDimensionSelectionVM>();
            cb.RegisterType<BoxDimensionsEntryVM>();
            cb.RegisterType<HireTransfersListVM>();
            cb.RegisterType<ProcessHireTransferVM>();
            cb.RegisterType<AddSOPLineVM>();
            cb.RegisterType<AmendDespatchSOPVM>();
            cb.RegisterType<WOWaveSelectionVM>();
            cb.RegisterType<WOWavePickParentVM>();
            cb.RegisterType<SignaturePageVM>();
            cb.RegisterType<VanPackerVM>();
            cb.RegisterType<VanPickerVM>();
            cb.RegisterType<VanUserCheckVM>();
            cb.RegisterType<WavePickCreationFromSOPsVM>();
            cb.RegisterType<IssueItemVM>();    
            // A type left out of this list fails only when something tries to resolve it, not at
            // Build, so a new view model must be added here before its page is opened.
            cb.RegisterType<AnalysisCodesListVM>();        
            
        }
    }
}
