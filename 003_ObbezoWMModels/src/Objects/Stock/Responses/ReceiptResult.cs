/*
 * Base receipt outcome: a result code that defaults to None, plus a message field and a number
 * field that start empty and zero.
 */
namespace Obbezo.WM.Models.Objects.Stock.Responses;

public class ReceiptResult
{
    public SuccessResult Result { get; set; }

    public string ConfirmRequiredExceptionMessage = "";
    public int ConfirmRequiredExceptionNumber = 0;
    
    public enum SuccessResult
    {
        None = 0,
        Partial = 1,
        Full = 2,
        ConfirmRequired = 3,
        /// <summary>
        /// Members from here take implicit values that continue after 3, so Error is 4 and
        /// SuccessPartial is 14.
        /// </summary>
        Error,
        Failure,
        Insuccessful,
        NoItemsReceived,
        NoReceipt,
        PartialReceipt,
        PartialSuccess,
        Processed,
        Success,
        SuccessCompleted,
        SuccessPartial
    }
}
