/*
 * After the base handler attaches a view, reaches the Android TabLayout through the private
 * TabbedPage fields _tabbedPageManager and _tabLayout by reflection and sets every tab's TextView
 * children to size 10. Missing fields or any error return false and leave the tabs unchanged.
 */
using Android.Util;
using Android.Widget;
using Google.Android.Material.Tabs;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Handlers;

namespace Obbezo.WM.Handlers
{
    public class CustomTabbedViewHandler : TabbedViewHandler
    {
        public override void SetVirtualView(Microsoft.Maui.IView view)
        {
            base.SetVirtualView(view);
            // The result is ignored, and only tabs that exist at this point are resized.
            SetTabFont(view);
          
        }

        private bool SetTabFont(Microsoft.Maui.IView view)
        {
            try
            {
                // If either private field does not exist, GetField returns null and the
                // null-conditional chain falls through to return false.
                var tabbedPageHandler = typeof(Microsoft.Maui.Controls.TabbedPage).GetField("_tabbedPageManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var tabbedPage = tabbedPageHandler?.GetValue(view);
                var layoutField = tabbedPage?.GetType().GetField("_tabLayout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
               
                if (layoutField?.GetValue(tabbedPage) is TabLayout tabLayout)
                {
                   
                    for (var i = 0; i < tabLayout.TabCount; i++)
                    {
                        var tab = tabLayout.GetTabAt(i);
                        var tabs = tab?.View;
                        for (var j = 0; j < tabs?.ChildCount; j++)
                        {
                            if (tabs?.GetChildAt(j) is TextView textView)
                            {
                                // TextView's single-argument TextSize setter uses scaled (sp)
                                // units.
                                textView.TextSize = 10;
                            }
                        }
                    }

                    return true;
                }


                return false;
            }
            catch
            {
                return false;
            }

         
        }
    }
}
