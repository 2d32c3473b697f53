using Obbezo.WM.DataTemplates.PickedOnWave;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Picked lines to confirm before despatch (a stock transfer's Picked tab), laid out as the lines picked on a wave.
    /// </summary>
    public class PickConfirmSerialsDataTemplateSelector : PickedOnWaveDataTemplateSelector
    {
    }
}
