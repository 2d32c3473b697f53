using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Cells for picked serials to confirm, each with Remove.
    /// </summary>
    public class PickConfirmSerialsDataTemplateSelector : BatchSerialDataTemplateSelector
    {
        public PickConfirmSerialsDataTemplateSelector() : base(typeof(BatchSerialViewCell), typeof(SerialViewCell)) { }
    }
}
