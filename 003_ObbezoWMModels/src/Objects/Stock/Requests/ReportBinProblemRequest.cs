/*
 * Request marking a bin item, by ID, as a problem or not, with reason text.
 */
namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class ReportBinProblemRequest
    {
        public long BinItemID { get; set; }
        public bool IsProblem { get; set; }
        public string ProblemReason { get; set; }
    }
}
