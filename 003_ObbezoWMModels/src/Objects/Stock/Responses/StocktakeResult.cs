/*
 * Carries a stocktake outcome code and a message for the caller.
 */
namespace Obbezo.WM.Models.Objects.Stock.Responses;

public class StocktakeResult
{
    public SuccessResult Result { get; set; }
    public string Message { get; set; }

    public enum SuccessResult
    {
        RecountsRequired = 1,
        Success = 2,
        /// <summary>
        /// Takes the implicit value 3.
        /// </summary>
        TryAgain
    }
}
