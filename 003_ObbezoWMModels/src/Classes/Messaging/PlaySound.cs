/*
 * Message naming a sound through a settable Sound string.
 */
namespace Obbezo.WM.Models.Classes.Messaging;

public class PlaySound
{
   public PlaySound()
   {
   }

   public string Sound { get; set; }
}
