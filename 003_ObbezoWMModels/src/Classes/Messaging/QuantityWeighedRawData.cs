/*
 * Message carrying a raw data string, fixed at construction.
 */
namespace Obbezo.WM.Models.Classes.Messaging;

public class QuantityWeighedRawData
{
   public string Data { get; }
   public QuantityWeighedRawData(string data)
   {
      Data = data;
   }
}
