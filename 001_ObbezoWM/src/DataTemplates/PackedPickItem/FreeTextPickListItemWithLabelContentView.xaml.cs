/*
 * A MAUI content view deriving from BaseContentView that only builds its XAML-declared layout in
 * the constructor, adding no behavior of its own.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.DataTemplates.PackedPickItem;


public partial class FreeTextPickListItemWithLabelContentView : BaseContentView
{
	public FreeTextPickListItemWithLabelContentView()
	{
		// Loads the paired XAML markup; named elements stay unset until this runs.
		InitializeComponent();
	}
}
