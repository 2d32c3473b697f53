/*
 * Plain data holder with four integer properties, lx, ly, mx and my, and no logic.
 */
namespace Obbezo.WM.Models.Infrastructure
{
    public class SignatureLine
    {
        public int lx { get; set; }
        public int ly { get; set; }
        public int mx { get; set; }
        public int my { get; set; }
    }
}
