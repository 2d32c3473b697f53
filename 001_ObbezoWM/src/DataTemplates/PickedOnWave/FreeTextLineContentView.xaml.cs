/*
 * Code-behind for a XAML content view built on BaseContentView.
 */
using Microsoft.Maui.Controls.Xaml;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PickedOnWave;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FreeTextLineContentView : BaseContentView
{
	public FreeTextLineContentView()
	{
		// Loads the compiled XAML layout into this view.
		InitializeComponent();
	}
}
