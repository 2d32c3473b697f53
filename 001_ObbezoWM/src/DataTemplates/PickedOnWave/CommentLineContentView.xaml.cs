/*
 * Code-behind for a compiled-XAML view deriving from BaseContentView; its constructor only builds
 * the paired markup.
 */
using Microsoft.Maui.Controls.Xaml;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PickedOnWave;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CommentLineContentView : BaseContentView
{
	public CommentLineContentView()
	{
		InitializeComponent();
	}
}
