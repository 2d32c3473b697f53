/*
 * Declares an empty view model that has only a parameterless constructor and holds no state.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;

namespace Obbezo.WM.ViewModels.Stock
{
    public class StockAndLocationEnquiryVM
    {
        public StockAndLocationEnquiryVM()
        {
        }
    }
}
