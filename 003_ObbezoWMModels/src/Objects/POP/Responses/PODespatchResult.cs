/*
 * Outcome of a despatch with a message; an unset Result reads as None, since that member has the
 * value 0.
 */
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects.POP.Responses
{
    public class PODespatchResult
    {
        public SuccessResult Result { get; set; }
        public string Message { get; set; }

        public enum SuccessResult
        {
            None = 0,
            Partial = 1,
            Full = 2
        }
    }
}
