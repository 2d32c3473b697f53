/*
 * Code-behind for a page bound to PrintServiceStatusVM; its constructor loads the compiled XAML
 * layout and hands any loading exception to the container's error handler rather than letting it
 * escape.
 */
using System;
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintServiceStatus : ViewPage<PrintServiceStatusVM>
    {
        public PrintServiceStatus()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The exception is caught here, so construction can finish even when the layout
                // failed to load.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
