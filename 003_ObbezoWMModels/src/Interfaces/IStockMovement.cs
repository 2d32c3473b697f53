/*
 * Stock quantity record stamped with a settable movement date.
 */
using System;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IStockMovement : IStockQuantityRecord
    {
        DateTime MovementDate { get; set; }
    }
}
