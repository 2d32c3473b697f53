/*
 * Builds the MAUI application host and keeps its service provider so code outside constructor
 * injection can reach the same container. CreateMauiApp chains configuration onto one builder. It
 * sets the root App type, maps a custom date picker handler, runs RegisterServices and
 * RegisterViewModels, enables the community toolkit and barcode reader, and registers fonts, then
 * calls Build. Every registration must be on the builder before Build runs, because the provider
 * is created from whatever has been added by then. Services are registered as singletons, while
 * most view models are transient and many are paired with an AddFactoryDelegate call for their
 * nested Factory type.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Poz1.NFCForms.Droid;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Dependency;
using Obbezo.WM.Droid.Dependencies;
using Obbezo.WM.Factories;
using Obbezo.WM.Handlers;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SQLite;
using Obbezo.WM.Models.Web;
using Obbezo.WM.Nfc;
using Obbezo.WM.SQLite;
using Obbezo.WM.ViewModels.Hire;
using Obbezo.WM.ViewModels.Infrastructure;
using Obbezo.WM.ViewModels.Issue;
using Obbezo.WM.ViewModels.JobCosting;
using Obbezo.WM.ViewModels.Kitting;
using Obbezo.WM.ViewModels.NonConformance;
using Obbezo.WM.ViewModels.POP;
using Obbezo.WM.ViewModels.SOP;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.ViewModels.StockTransfer;
using Obbezo.WM.ViewModels.Transfer;
using Obbezo.WM.ViewModels.WO;
using Obbezo.WM.ViewModels.WorksOrders;
using ZXing.Net.Maui.Controls;

namespace Obbezo.WM;

public static class MauiProgram
{
    /// <summary>
    /// Static, so one provider is shared across the whole process. It stays null until
    /// CreateMauiApp assigns it, and a second call to CreateMauiApp would replace it with the new
    /// host's provider.
    /// </summary>
    private static IServiceProvider _serviceProvider;

    /// <summary>
    /// Order inside this method matters. The chained calls only record configuration on the
    /// builder. Build then turns the service collection into the provider, so anything registered
    /// afterwards would never reach pages or Resolve.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        // The argument matches the parameter's default, so this behaves the same as calling
        // CreateBuilder with no arguments.
        var builder = MauiApp.CreateBuilder( true);

        // Each chained call returns the same builder, and reassigning it keeps that builder for
        // Build below. The Snackbar option matters only on Windows, where the toolkit's Snackbar
        // stays disabled unless it is switched on. The relative order of RegisterServices and
        // RegisterViewModels does not matter, because nothing is resolved until after Build.
        builder = builder.UseMauiApp<App>()
            .ConfigureMauiHandlers(handlers =>
            {
                // Every NullableDatePicker2 on any page is rendered by ObbezoDatePickerHandler.
                // Removing this line falls back to whatever handler the control's base type maps
                // to.
                handlers.AddHandler(typeof(NullableDatePicker2), typeof(ObbezoDatePickerHandler));
            })
            .RegisterServices()
            .RegisterViewModels()
            .UseMauiCommunityToolkit(options => { options.SetShouldEnableSnackbarOnWindows(true); })
            .UseBarcodeReader()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that FontFamily values refer to. Renaming an
                // alias breaks every reference to it, and the file name must match a bundled font
                // file.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                // The icon font is registered the same way. Glyphs drawn with the
                // MaterialFontFamily alias depend on this exact file being present.
                fonts.AddFont("materialdesigniconswebfont.ttf", "MaterialFontFamily");
            });

        // Resolve uses the same container the MAUI host injects into pages and handlers, so a
        // singleton obtained through Resolve is the same instance the pages receive.
        var app = builder.Build();
        // This assignment must happen before anything calls Resolve. Until it does, Resolve
        // dereferences a null field and throws NullReferenceException.
        _serviceProvider = app.Services;

        // By the time the caller receives the app, the static provider is already set, so Resolve
        // is usable immediately afterwards.
        return app;
    }

    /// <summary>
    /// GetRequiredService throws InvalidOperationException when T has no registration instead of
    /// returning null. For a singleton such as IBarcodeService, every call returns the same
    /// instance. For a transient view model such as MainMenuVM, every call constructs a new one
    /// with its dependencies resolved from this container.
    /// </summary>
    public static T Resolve<T>() => _serviceProvider.GetRequiredService<T>();

    /// <summary>
    /// An extension method, so it can sit in the builder chain. Every entry here is a singleton.
    /// The container builds each one the first time it is requested and then hands out that one
    /// instance for the rest of the app's life, so state held in these services is shared by every
    /// page and view model.
    /// </summary>
    public static MauiAppBuilder RegisterServices(this MauiAppBuilder mauiAppBuilder)
    {
        // Each interface maps to exactly one implementation here. Consumers depend on the
        // interface, so swapping the implementation means changing only this line. If the same
        // interface were registered twice, GetRequiredService would return the last registration.
        mauiAppBuilder.Services.AddSingleton<IWABDataService, RestService>();

        // The coordinators and the error handler are singletons too. A view model that injects one
        // of them sees whatever state another view model left behind earlier in the session.
        mauiAppBuilder.Services.AddSingleton<IStockItemCoordinator, StockItemCoordinator>();
        mauiAppBuilder.Services.AddSingleton<IErrorHandler, ErrorHandler>();
        mauiAppBuilder.Services.AddSingleton<IPickCoordinator, PickCoordinator>();
        mauiAppBuilder.Services.AddSingleton<IAppDataCoordinator, AppDataCoordinator>();
        mauiAppBuilder.Services.AddSingleton<IBarcodeService, BarcodeService>();

        // The local repository and the ISQLite service below are separate singleton registrations.
        // Each is built once no matter how many view models take it.
        mauiAppBuilder.Services.AddSingleton<IAsyncLocalRepository, WHM_SQLLiteRepository>();
        mauiAppBuilder.Services.AddSingleton<ISoundPlayer, SoundPlayer>();
        // Both the interface and the implementation are fully qualified. That pins the
        // registration to these exact types rather than any same-named type that other namespaces
        // in scope might supply.
        mauiAppBuilder.Services.AddSingleton<Obbezo.WM.Models.Dependency.IDeviceInfo, Obbezo.WM.Droid.Dependencies.DeviceInfo>();
        mauiAppBuilder.Services.AddSingleton<IVersionNo, VersionNoService>();
        // This and the other Droid-namespace types are registered without any platform check. The
        // file therefore compiles only for targets where these types exist.
        mauiAppBuilder.Services.AddSingleton<ISQLite, SQLite_Android>();
        mauiAppBuilder.Services.AddSingleton<IBluetoothHandler, BluetoothHandler>();
        mauiAppBuilder.Services.AddSingleton<IAudio, AudioService>();
        mauiAppBuilder.Services.AddSingleton<INfcForms, NfcForms>();
        // The last service registration. Returning the builder lets CreateMauiApp continue the
        // chain with RegisterViewModels.
        mauiAppBuilder.Services.AddSingleton<ISerialPortManager, SerialPortManager>();
        return mauiAppBuilder;
    }

    /// <summary>
    /// Also an extension method in the builder chain. LoginCoordinator and the two page factories
    /// are singletons, and everything else is transient. A transient view model is constructed anew
    /// on each resolution, so screen state does not carry over between visits unless it lives in a
    /// singleton service.
    /// </summary>
    public static MauiAppBuilder RegisterViewModels(this MauiAppBuilder mauiAppBuilder)
    {
        // LoginCoordinator is a singleton, so the same instance, and any login state it holds, is
        // shared by everything that receives it. Its nested Factory type is registered separately
        // on the next line.
        mauiAppBuilder.Services.AddSingleton<LoginCoordinator>();
        mauiAppBuilder.Services.AddFactoryDelegate<LoginCoordinator.Factory>();


        // Both factories are registered by concrete type with no interface. Consumers must
        // therefore ask for SerialPopupFactory or TransferStockPageFactory directly.
        mauiAppBuilder.Services.AddSingleton<SerialPopupFactory>();
        mauiAppBuilder.Services.AddSingleton<TransferStockPageFactory>();

        // This is the pairing used throughout the method: a transient registration of the view
        // model, then AddFactoryDelegate for its nested Factory type. Removing one half of a pair
        // leaves the other registered, and any consumer that asks for the removed type fails at
        // resolution time.
        mauiAppBuilder.Services.AddTransient<ImmediateIssueVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<ImmediateIssueVM.Factory>();

        mauiAppBuilder.Services.AddTransient<ImmediateWriteOffVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<ImmediateWriteOffVM.Factory>();

        // View models without a Factory pairing are requested by their own type, for example
        // through constructor injection or Resolve. Each request yields a fresh instance.
        mauiAppBuilder.Services.AddTransient<InspectItemVM>();
        mauiAppBuilder.Services.AddTransient<WavePickSOPSelectionVM>();
        mauiAppBuilder.Services.AddTransient<SOPsToDespatchVM>();

        mauiAppBuilder.Services.AddTransient<BeginInternalIssueVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<BeginInternalIssueVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SelectPhaseStageActivityVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SelectPhaseStageActivityVM.Factory>();

        mauiAppBuilder.Services.AddTransient<BeginWriteOffVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<BeginWriteOffVM.Factory>();

        mauiAppBuilder.Services.AddTransient<EnterQuantityVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<EnterQuantityVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SerialRequiredListVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SerialRequiredListVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SerialRequiredScanVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SerialRequiredScanVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SelectSerialsVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SelectSerialsVM.Factory>();

        // The settings-related view models below are transient like the rest. Values that must
        // outlive a page therefore have to be kept by a singleton service rather than by the view
        // model.
        mauiAppBuilder.Services.AddTransient<BluetoothDevicesVM>();
        mauiAppBuilder.Services.AddTransient<LoginPageVM>();
        mauiAppBuilder.Services.AddTransient<SelectServerVM>();
        mauiAppBuilder.Services.AddTransient<MainMenuVM>();
        mauiAppBuilder.Services.AddTransient<VersionVM>();
        mauiAppBuilder.Services.AddTransient<PrintServiceStatusVM>();
        mauiAppBuilder.Services.AddTransient<BarcodeScanTestsVM>();
        mauiAppBuilder.Services.AddTransient<BarcodeSearchVM>();
        mauiAppBuilder.Services.AddTransient<SelectWarehouseVM>();

        // These three settings view models each get a Factory pairing. SettingsVM, further down,
        // is registered without one.
        mauiAppBuilder.Services.AddTransient<SetDefaultPrintersVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SetDefaultPrintersVM.Factory>();

        mauiAppBuilder.Services.AddTransient<WeighingScaleSettingsVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<WeighingScaleSettingsVM.Factory>();

        mauiAppBuilder.Services.AddTransient<DisplaySettingsVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<DisplaySettingsVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SettingsVM>();

        mauiAppBuilder.Services.AddTransient<SelectJobVM>();
        mauiAppBuilder.Services.AddTransient<SelectProjectHeaderVM>();

        // Kit and works-order view models follow the same rules. The plain transient entries are
        // resolved by type, and those with an AddFactoryDelegate line are also reachable through
        // their Factory.
        mauiAppBuilder.Services.AddTransient<KitSelectionVM>();

        mauiAppBuilder.Services.AddTransient<BuildKitVM>();
        mauiAppBuilder.Services.AddTransient<DisassembleStockItemVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<DisassembleStockItemVM.Factory>();

        // Each of these four is registered as a plain transient with no Factory. Every resolution
        // constructs a new instance.
        mauiAppBuilder.Services.AddTransient<POSelectionVM>();
        mauiAppBuilder.Services.AddTransient<ReceivePOVM>();
        mauiAppBuilder.Services.AddTransient<ContainerSelectionVM>();
        mauiAppBuilder.Services.AddTransient<ReceiveContainerVM>();

        mauiAppBuilder.Services.AddTransient<NonConformanceVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<NonConformanceVM.Factory>();

        mauiAppBuilder.Services.AddTransient<RenlelinCourierOptionsVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<RenlelinCourierOptionsVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SOPFilterVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SOPFilterVM.Factory>();

        mauiAppBuilder.Services.AddTransient<StockTransferFilterVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<StockTransferFilterVM.Factory>();

        mauiAppBuilder.Services.AddTransient<PreAllocationsVM>();
        mauiAppBuilder.Services.AddTransient<SOPSelectionVM>();
        mauiAppBuilder.Services.AddTransient<SOPQuantityInWhichTotesVM>();

        mauiAppBuilder.Services.AddTransient<WaveInfoVM>();
        mauiAppBuilder.Services.AddTransient<TiltedWavePickSOPSelectionVM>();
        mauiAppBuilder.Services.AddTransient<TiltedWaveSelectionVM>();
        mauiAppBuilder.Services.AddTransient<WaveSelectionVM>();
        mauiAppBuilder.Services.AddTransient<CreateNewWaveVM>();

        // AddStockVM and ChangeBinVM each get a transient registration plus a Factory pairing, the
        // same pattern as ImmediateIssueVM.
        mauiAppBuilder.Services.AddTransient<AddStockVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<AddStockVM.Factory>();

        mauiAppBuilder.Services.AddTransient<ChangeBinVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<ChangeBinVM.Factory>();

        mauiAppBuilder.Services.AddTransient<PickItemVM>();
        mauiAppBuilder.Services.AddTransient<BoxSelectionVM>();
        mauiAppBuilder.Services.AddTransient<DespatchBoxVM>();
        mauiAppBuilder.Services.AddTransient<SuggestedPalletListVM>();
        mauiAppBuilder.Services.AddTransient<ConfirmSOBoxLabelPrintingVM>();

        mauiAppBuilder.Services.AddTransient<TransferStockGroupedVM>();
        mauiAppBuilder.Services.AddTransient<LoadingVM>();
        mauiAppBuilder.Services.AddTransient<SOPDespatchPackagesVM>();

        mauiAppBuilder.Services.AddTransient<TransferStockAllocationsVM>();
        mauiAppBuilder.Services.AddTransient<SelectStockAdvancedVM>();
        mauiAppBuilder.Services.AddTransient<SelectBinItemSelectionVM>();
        mauiAppBuilder.Services.AddTransient<SelectTargetBinsVM>();
        mauiAppBuilder.Services.AddTransient<SelectStockItemVM>();
        mauiAppBuilder.Services.AddTransient<MoveToSummaryVM>();
        // The stocktake list view models are plain transients. Two pages that resolve the same
        // type each get their own instance and share nothing through the view model.
        mauiAppBuilder.Services.AddTransient<StocktakeBinListVM>();
        mauiAppBuilder.Services.AddTransient<StocktakeItemListVM>();
        mauiAppBuilder.Services.AddTransient<DynamicStocktakeBinListVM>();
        mauiAppBuilder.Services.AddTransient<DynamicStocktakeItemListVM>();

        mauiAppBuilder.Services.AddTransient<TraceableComponentListVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<TraceableComponentListVM.Factory>();

        mauiAppBuilder.Services.AddTransient<StockAttributeListVM>();
        mauiAppBuilder.Services.AddTransient<AmendShippingContainerContentsVM>();

        mauiAppBuilder.Services.AddTransient<StocktakeListVM>();
        mauiAppBuilder.Services.AddTransient<DynamicStocktakeListVM>();

        // The works-order group mixes plain transients with Factory-paired ones such as
        // ActionWorksOrderVM and AmendWOFIVM.
        mauiAppBuilder.Services.AddTransient<WorksOrderListVM>();
        mauiAppBuilder.Services.AddTransient<WorksOrderLinesVM>();

        mauiAppBuilder.Services.AddTransient<ActionWorksOrderVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<ActionWorksOrderVM.Factory>();


        mauiAppBuilder.Services.AddTransient<BinAndStockSelectionVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<BinAndStockSelectionVM.Factory>();

        mauiAppBuilder.Services.AddTransient<AmendWOFIVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<AmendWOFIVM.Factory>();

        mauiAppBuilder.Services.AddTransient<AllocatedWorksOrderLinesVM>();

        mauiAppBuilder.Services.AddTransient<PickedWorksOrderLinesVM>();
        mauiAppBuilder.Services.AddTransient<IssuedWorksOrderLinesVM>();
        mauiAppBuilder.Services.AddTransient<WorksOrderFinishedItemsVM>();

        mauiAppBuilder.Services.AddTransient<AllocatedKitLinesVM>();
        mauiAppBuilder.Services.AddTransient<PickedKitLinesVM>();

        // DespatchSOPVM and its related despatch view models each register both the type and its
        // Factory.
        mauiAppBuilder.Services.AddTransient<DespatchSOPVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<DespatchSOPVM.Factory>();
        mauiAppBuilder.Services.AddTransient<SelectStoreVM>();

        mauiAppBuilder.Services.AddTransient<TotePackSelectionVM>();

        mauiAppBuilder.Services.AddTransient<DespatchSOPToPickVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<DespatchSOPToPickVM.Factory>();

        mauiAppBuilder.Services.AddTransient<DespatchSOPPickedVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<DespatchSOPPickedVM.Factory>();

        mauiAppBuilder.Services.AddTransient<WOWaveToPickVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<WOWaveToPickVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SOPInformationVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SOPInformationVM.Factory>();

        mauiAppBuilder.Services.AddTransient<ConfirmLabelPrintingVM>();
        mauiAppBuilder.Services.AddTransient<ViewStockItemImageVM>();

        // DespatchStockTransferVM carries a Factory, while the list and pack view models around it
        // are plain transients.
        mauiAppBuilder.Services.AddTransient<DespatchStockTransfersListVM>();
        mauiAppBuilder.Services.AddTransient<DespatchStockTransferVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<DespatchStockTransferVM.Factory>();
        mauiAppBuilder.Services.AddTransient<DespatchStockTransferToPackVM>();



        mauiAppBuilder.Services.AddTransient<StockTransferInfoVM>();

        mauiAppBuilder.Services.AddTransient<TransfersListVM>();
        mauiAppBuilder.Services.AddTransient<WavePutAwayItemsListVM>();
        mauiAppBuilder.Services.AddTransient<ShippingContainerContentsVM>();

        // TransferVM and ReceiveStockTransferVM are paired with their Factory delegates. The
        // receive selection and receive view models after them are not.
        mauiAppBuilder.Services.AddTransient<TransferVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<TransferVM.Factory>();

        mauiAppBuilder.Services.AddTransient<ReceiveStockTransferVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<ReceiveStockTransferVM.Factory>();

        mauiAppBuilder.Services.AddTransient<ReceiveStockTransferReceiveVM>();
        mauiAppBuilder.Services.AddTransient<ReceiveStockTransferSelectionVM>();
        mauiAppBuilder.Services.AddTransient<StockTransferInfoVM>();

        mauiAppBuilder.Services.AddTransient<AddEditStockTransferVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<AddEditStockTransferVM.Factory>();

        mauiAppBuilder.Services.AddTransient<AddEditStockTransferInfoVM>();
        mauiAppBuilder.Services.AddTransient<AddEditStockTransferItemsVM>();

        mauiAppBuilder.Services.AddTransient<SelectPOLineVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SelectPOLineVM.Factory>();

        // The stock-item and traceable-item information view models are all Factory-paired
        // transients.
        mauiAppBuilder.Services.AddTransient<StockItemInfoVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<StockItemInfoVM.Factory>();

        mauiAppBuilder.Services.AddTransient<StockItemLocationsVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<StockItemLocationsVM.Factory>();

        mauiAppBuilder.Services.AddTransient<ViewBatchSerialNumbersVM>();

        mauiAppBuilder.Services.AddTransient<StockOnOrderVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<StockOnOrderVM.Factory>();

        mauiAppBuilder.Services.AddTransient<StockTraceablesVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<StockTraceablesVM.Factory>();

        mauiAppBuilder.Services.AddTransient<TraceableItemInfoVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<TraceableItemInfoVM.Factory>();

        mauiAppBuilder.Services.AddTransient<TraceableItemLocationsVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<TraceableItemLocationsVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SelectSingleBinVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SelectSingleBinVM.Factory>();

        // Return handling is split: ReceiveSOPReturnVM has a Factory, while SOPReturnSelectionVM,
        // POReturnSelectionVM and DespatchPOReturnVM do not.
        mauiAppBuilder.Services.AddTransient<SOPReturnSelectionVM>();
        mauiAppBuilder.Services.AddTransient<ReceiveSOPReturnVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<ReceiveSOPReturnVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SerialErrorListVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<SerialErrorListVM.Factory>();

        mauiAppBuilder.Services.AddTransient<POReturnSelectionVM>();
        mauiAppBuilder.Services.AddTransient<DespatchPOReturnVM>();

        mauiAppBuilder.Services.AddTransient<TransferStockVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<TransferStockVM.Factory>();

        // Of the replenishment view models, only ReplenishmentItemsVM gets a Factory. The pick and
        // put-away lists are plain transients.
        mauiAppBuilder.Services.AddTransient<ReplenishmentSelectionVM>();

        mauiAppBuilder.Services.AddTransient<ReplenishmentItemsVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<ReplenishmentItemsVM.Factory>();

        mauiAppBuilder.Services.AddTransient<ReplenishmentItemsToPickVM>();
        mauiAppBuilder.Services.AddTransient<ReplenishmentItemsToPutAwayVM>();
        mauiAppBuilder.Services.AddTransient<NFCSetupVM>();

        // BoxDimensionsEntryVM has a Factory pairing, and BoxDimensionSelectionVM is resolved by
        // type only.
        mauiAppBuilder.Services.AddTransient<BoxDimensionSelectionVM>();
        mauiAppBuilder.Services.AddTransient<BoxDimensionsEntryVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<BoxDimensionsEntryVM.Factory>();


        mauiAppBuilder.Services.AddTransient<HireTransfersListVM>();
        mauiAppBuilder.Services.AddTransient<ProcessHireTransferVM>();

        mauiAppBuilder.Services.AddTransient<AddSOPLineVM>();

        mauiAppBuilder.Services.AddTransient<AmendDespatchSOPVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<AmendDespatchSOPVM.Factory>();

        mauiAppBuilder.Services.AddTransient<WOWaveSelectionVM>();


        // WOWavePickParentVM is Factory-paired. The signature, van and wave-creation view models
        // that follow are plain transients.
        mauiAppBuilder.Services.AddTransient<WOWavePickParentVM>();
        mauiAppBuilder.Services.AddFactoryDelegate<WOWavePickParentVM.Factory>();

        mauiAppBuilder.Services.AddTransient<SignaturePageVM>();

        mauiAppBuilder.Services.AddTransient<VanPackerVM>();
        mauiAppBuilder.Services.AddTransient<VanPickerVM>();

        mauiAppBuilder.Services.AddTransient<VanUserCheckVM>();

        mauiAppBuilder.Services.AddTransient<WavePickCreationFromSOPsVM>();
        mauiAppBuilder.Services.AddTransient<IssueItemVM>();

        mauiAppBuilder.Services.AddTransient<AnalysisCodesListVM>();

        // The last view model registration. It is transient like the others, so each resolution
        // creates a new camera reader view model.
        mauiAppBuilder.Services.AddTransient<CameraBarcodeReaderVM>();
        // Returning the same builder lets CreateMauiApp chain the toolkit, barcode and font
        // configuration after this call.
        return mauiAppBuilder;
    }
}
