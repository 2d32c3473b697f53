/*
 * A XAML-compiled MAUI content view whose constructor only builds its layout from the paired XAML.
 */
using Microsoft.Maui.Controls.Xaml;

using CommunityToolkit.Maui.Behaviors;

using Obbezo.WM.Controls;

#pragma warning disable CA1416

namespace Obbezo.WM.DataTemplates.PickedOnWave;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StandardItemLineContentView : BaseContentView
{
	public StandardItemLineContentView()
	{
		// Named XAML elements stay null until InitializeComponent runs, so later constructor code
		// must follow it.
		this.InitializeComponent();
		
	}
}
