using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Cells for the available serials to choose from.
    /// </summary>
    public class AvailableSerialListDataTemplateSelector : BatchSerialDataTemplateSelector
    {
        public AvailableSerialListDataTemplateSelector() : base(typeof(AvailableBatchSerialViewCell), typeof(AvailableSerialSelectViewCell)) { }
    }
}
