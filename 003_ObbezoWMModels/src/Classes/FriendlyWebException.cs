/*
 * An exception type whose only constructor takes a message.
 */
namespace Obbezo.WM.Models.Classes
{
    public class FriendlyWebException : Exception
    {
        public FriendlyWebException(string msg) : base(msg) { }
    }
}
