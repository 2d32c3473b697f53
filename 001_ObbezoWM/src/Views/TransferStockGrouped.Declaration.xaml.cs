namespace Obbezo.WM.Views
{
    using Acr.UserDialogs;
    using Models;
    using Obbezo.WM.Classses;
    using Obbezo.WM.ViewModels.Base;
    using Obbezo.WM.ViewModels.Stock;
    using Xamarin.Forms.Xaml;

    public partial class TransferStockGrouped :
        Controls.ViewPage<TransferStockGroupedVM>,
        IScanHandler, IShippingContainer
    {
    }
}
