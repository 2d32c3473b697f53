/*
 * Holds one menu entry: an Id, a display title and a target page type.
 */
using Obbezo.WM.Models;
using System;

namespace Obbezo.WM.Views.WorksOrders
{
    public class OperationMenuItem
    {
        public OperationMenuItem()
        {
            // Defaults the target so an entry with no type set still opens OperationDetail.
            TargetType = typeof(OperationDetail);
        }
        public int Id { get; set; }
        public string Title { get; set; }

        public Type TargetType { get; set; }
    }
}
