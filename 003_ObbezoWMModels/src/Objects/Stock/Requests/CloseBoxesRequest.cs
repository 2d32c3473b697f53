/*
 * Plain data holder that bundles the shipping containers to close with despatch results, a
 * selected courier name and a flag for creating courier labels.
 */
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Stock.Responses;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class CloseBoxesRequest
    {
        public List<ShippingContainer> ShippingContainers { get; set; }
        public bool CreateCourierLabels { get; set; }
        public List<DespatchResult> DespatchResults { get; set; }
        public string SelectedCourier { get; set; }
    }
}
