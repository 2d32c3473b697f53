using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.Factories
{
    /// <summary>
    /// Builds the serial entry screen a "SerialsRequired" message asks for: the list screen when
    /// the ShowSerialListOnPick setting is on and the serials are of stock already held, otherwise the scan screen.
    /// </summary>
    public class SerialPopupFactory
    {
        private readonly IAsyncLocalRepository LocalRepo;

        public SerialPopupFactory(IAsyncLocalRepository repo)
        {
            LocalRepo = repo;
        }

        public async Task<Page> GetPopup(SerialsRequiredArgs args)
        {
            var setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == Setting.ShowSerialListOnPick);
            bool.TryParse(setting?.Value, out var showList);

            if (showList && args.GoodsType != StockQuantityRecord.GoodsTypes.Receipt && args.GoodsType != StockQuantityRecord.GoodsTypes.Goods_In)
                return new SerialRequiredListPopup(args);

            return new SerialRequiredPopup(args);
        }
    }
}
