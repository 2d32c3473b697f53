/*
 * Not-found error type that only passes its message to FriendlyWebException.
 */
namespace Obbezo.WM.Models.Classes
{
	public class NotFound404Exception : FriendlyWebException
    {
        public NotFound404Exception(string msg) : base(msg) { }
    }
}
