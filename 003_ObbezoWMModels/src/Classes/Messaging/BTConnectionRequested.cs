/*
 * Empty message type; its arrival alone is the signal.
 */
namespace Obbezo.WM.Models.Classes.Messaging;

public class BTConnectionRequested
{
   public BTConnectionRequested()
   {
   }
}
