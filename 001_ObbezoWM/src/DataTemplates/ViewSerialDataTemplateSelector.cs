using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Cells for serials shown, view only.
    /// </summary>
    public class ViewSerialDataTemplateSelector : BatchSerialDataTemplateSelector
    {
        public ViewSerialDataTemplateSelector() : base(typeof(ViewBatchSerialViewCell), typeof(ViewSerialViewCell)) { }
    }
}
