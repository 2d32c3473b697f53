/*
 * Pairs two strings, set by the constructor and changeable afterwards, with no change
 * notification.
 */
namespace Obbezo.WM.Models.Objects.Infrastructure
{
    public class InfoTabHelper
    {
        public string Item1 { get; set; }
        public string Item2 { get; set; }

        public InfoTabHelper(string item1, string item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}
