/*
 * Message carrying a decimal quantity, fixed at construction.
 */
namespace Obbezo.WM.Models.Classes.Messaging;

public class QuantityWeighed
{
   public decimal Quantity { get; }
   public QuantityWeighed(decimal quantity)
   {
      Quantity = quantity;
   }
}
