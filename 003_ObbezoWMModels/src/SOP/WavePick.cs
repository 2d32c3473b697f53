namespace Obbezo.WM.Models.SOP;

/// <summary>
/// A wave of sales orders picked together. It is listed beside sales orders: SOPOrderReturnID is
/// the wave's ID and DocumentNo its number.
/// </summary>
public class WavePick : SOPOrderReturn
{
    /// <summary>
    /// What happened to the last order added to the wave.
    /// </summary>
    public enum LastSOPAddedToWave { Added, AlreadyExisted, AlreadyExists = AlreadyExisted }

    public List<SOPOrderReturn> SOPs { get; set; }
    public LastSOPAddedToWave LastSOPAddedToWaveStatus { get; set; }
}
