/*
 * Message carrying the added TraceableItem, fixed at construction.
 */
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Classes.Messaging;

public class SerialAdded
{
   public TraceableItem TraceableItem { get; }
   public SerialAdded(TraceableItem traceableItem)
   {
      TraceableItem = traceableItem;
   }
}
