/*
 * Carries one flag, CloseForm, which is false unless a caller sets it.
 */
namespace Obbezo.WM.Models.Objects.Stock;

public class BinActionResult
{
    public bool CloseForm { get; set; }
}
