/*
 * Records one barcode scan check. The PropertyChanged weaver attribute makes each auto-property
 * raise change notifications. ScanStatus starts as "Pending" and IsFailed starts false.
 */
using PropertyChanged;

namespace Obbezo.WM.Models.Objects.Infrastructure
{
    [AddINotifyPropertyChangedInterface]
    public class BarcodeScanTest
    {
        public int Sequence { get; set; }
        public string BarcodeValue { get; set; }
        public string ExpectedValue { get; set; }
        public string ScannedValue { get; set; }
        public string ScanStatus { get; set; } = "Pending";
        public bool IsFailed { get; set; }
    }
}
