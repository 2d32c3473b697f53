/*
 * Shows a searchable list of zones with their users, loaded through the data service that the base
 * list view model holds. Choosing an item looks at the page beneath this one on the navigation
 * stack: wave or SOP selection pages have their view models reloaded, and a settings page causes
 * this page to be popped. A static helper turns the active zones into a banner sentence for a
 * given unit word.
 */
using FormsToolkit;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class VanUserCheckVM : WHListWithSearchVM<ObbezoWABZone>
    {
        public VanUserCheckVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Zones";
            }
        }

        /// <summary>
        /// Supplies the items for the base list; on failure the error is passed to the container's
        /// error handler and null is returned instead of rethrowing.
        /// </summary>
        protected override async Task<IEnumerable<ObbezoWABZone>> LoadDataInternal()
        {
            try
            {
                return await DataService.GetObbezoWABZoneUsers();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);

                return null;
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The last stack entry is this page, so index - 2 is the page this one was
                    // opened from.
                    var index = NavigationStack.Count;

                    if (NavigationStack[index - 2].GetType() == typeof(Views.WaveSelection))
                    {
                        var vm = (WaveSelectionVM)NavigationStack[index - 2].BindingContext;
                        // Only the settings case pops this page; here the previous page's data is
                        // reloaded with true.
                        await vm.LoadData(true);
                    }
                    else if (NavigationStack[index - 2].GetType() == typeof(Views.SOPSelection))
                    {
                        var vm = (SOPSelectionVM)NavigationStack[index - 2].BindingContext;
                        await vm.LoadData(true);
                    }
                    else if (NavigationStack[index - 2].GetType() == typeof(Views.Settings))
                    {
                        await PopAsync();
                    }
                });
            }
        }
        
        public static string BuildZoneBannerText(List<ObbezoWABZone> oActiveZones, string units, IWABDataService ds)
        {
            StringBuilder str = new StringBuilder();
            // Blocks on the task to get the total number of zones, which each branch below
            // compares against.
            int zoneCount = ds.GetObbezoWABZones().Result.Count;

            //If the user has 5 or more zones, just show the unit and their total zone count
            //don't want to start showing them all
            if (oActiveZones.Count >= 5 && oActiveZones.Count != zoneCount)
            {
                str.Clear();
                str.Append(String.Format("You are currently viewing {0} that need items picked in {1} zones", units, oActiveZones.Count));
            }
            else if (oActiveZones.Count == zoneCount)
            {
                str.Clear();
                str.Append("You are currently viewing all " + units + ", showing all " + units + " with zones attached");
            }
            else if (oActiveZones.Count == 0 && zoneCount != 0)
            {
                str.Clear();
                str.Append("There are no zones selected, all " + units + " are being shown");
            }
            else if (zoneCount == 0)
            {
                str.Clear();
                str.Append("Zones have not been set up in Sage so this feature will not function");
            }
            else
            {
                //if only 1 zone, then the words are slightly different
                if (oActiveZones.Count == 1)
                {
                    str.Append("You are currently viewing " + units + " that need items picked in zone ");
                }
                else
                {
                    str.Append("You are currently viewing " + units + " that need items picked in zones" + " ");
                }

                //list all the zone names
                foreach (ObbezoWABZone z in oActiveZones)
                {
                    str.Append(z.Name);
                    str.Append(", ");
                }
                // Example: zones A and B build "A, B, ", which trims to "A, B".
                str.Remove((str.Length - 2), 2);  //remove the last ', '
            }

            return str.ToString();
        }
    }
}
