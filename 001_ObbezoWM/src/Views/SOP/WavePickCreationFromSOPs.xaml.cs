using System.Collections.Generic;
using System.Linq;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    /// <summary>
    /// Turns the chosen orders for one customer and address into a wave; all start selected.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WavePickCreationFromSOPs : ViewPage<WavePickCreationFromSOPsVM>
    {
        public WavePickCreationFromSOPs(List<SOPOrderReturn> sops)
        {
            InitializeComponent();
            sops.ForEach(s => s.IsSelected = true);
            ViewModel.SOPs = sops;
        }
    }
}
