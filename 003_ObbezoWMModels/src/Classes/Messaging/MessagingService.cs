/*
 * Describes dialogs (an alert, a text prompt, a choice list and a yes/no question) as plain
 * request objects that code sends as messages for a receiver to show, with the answer returned
 * through OnCompleted.
 */
using Xamarin.Forms;

namespace Obbezo.WM.Models.Classes.Messaging;

public class MessagingServiceAlert
{
   /// <summary>
   /// Only reads DateTime.UtcNow and discards it; it has no other effect.
   /// </summary>
   public static void Init()
   {
      _ = DateTime.UtcNow;
   }
   public string Title { get; set; }
   public string Message { get; set; }
   public string Cancel { get; set; }
   public Action OnCompleted { get; set; }
}

public class MessagingServiceAskInput
{
   public string Title { get; set; }
   public string Question { get; set; }
   public Keyboard InputType { get; set; }
   public string CurrentValue { get; set; }
   public Func<string,bool> Validate { get; set; }
   public Action<string> OnCompleted { get; set; }
}

public class MessagingServiceChoice
{
   public static void Init()
   {
      _ = DateTime.UtcNow;
   }
   public string Title { get; set; }
   public string Cancel { get; set; }
   public string Destruction { get; set; }
   public string[] Items { get; set; }
   public Action<string> OnCompleted { get; set; }
}

public class MessagingServiceQuestion
{
   public static void Init()
   {
      _ = DateTime.UtcNow;
   }
   public string Title { get; set; }
   public string Question { get; set; }
   public string Positive { get; set; }
   public string Negative { get; set; }
   /// <summary>
   /// ItemCanTapHandler reads true as the Positive answer and false as the Negative one.
   /// </summary>
   public Action<bool> OnCompleted { get; set; }
}
