/*
 * Empty view model: it has only a parameterless constructor and no state.
 */
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;

namespace Obbezo.WM.ViewModels.Stock
{
    public class TraceableItemEnquiryVM
    {
		public TraceableItemEnquiryVM()
		{

		}
	}
}
