using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// Despatches closed packages: their picked lines go out on the chosen courier service, then
    /// the packages are closed (with courier labels when a service was chosen).
    /// </summary>
    public class PackageHelper
    {
        public async Task DespatchPackages(List<ShippingContainer> boxes, bool createCourierLabels, List<PickListItem> pickListItems,
            string selectedCourier, Dictionary<string, string> additionalInfo)
        {
            var dataService = AppContainer.Container.Resolve<IWABDataService>();
            var result = await dataService.DespatchSOPLines(pickListItems, false, DateTime.Now,
                Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID, boxes, boxes.Count, selectedCourier, null, additionalInfo);
            await dataService.CloseBoxes(boxes, createCourierLabels, new List<DespatchResult> { result }, selectedCourier);
        }
    }
}
