namespace Obbezo.WM.Views
{
    using Acr.UserDialogs;
    using Models;
    using Services;
    using Services.Stock;
    using Services.Tasks;
    using Obbezo.WM.Classses;
    using Obbezo.WM.ViewModels.Base;
    using Obbezo.WM.ViewModels.Stock;
    using ViewModels.Misc;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Views\\Stock\\Transfer\\TransferStockGrouped.xaml")]
    public partial class TransferStockGrouped :
        Controls.ViewPage<TransferStockGroupedVM>,
        IScanHandler, IShippingContainer
    {
    }
}
