/*
 * Part of the tabbed despatch page. The constructor builds the layout, gives the first tab a
 * header taken from the picking fragment it hosts, and makes that tab current. Two static
 * factories build list-cell templates. Each shows its bound item as text and, on tap, passes that
 * item to a MoveToBinSelectedCommand found on the parent's binding context rather than on the
 * item.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Constants;
using Obbezo.WM.Controls;
using Obbezo.WM.Fragments.PF;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DespatchSOP : TabbedPage, IScanHandler, IHasColor
	{
		public DespatchSOP()
		{
			InitializeComponent();

			//Setting FirstTabHeader
			// ReSharper disable once ObjectCreationAsStatement
			new InfoTabHelper(TabPickedOnWavePageA)
			{
				// The helper object is not kept, and its header values are read from the child
				// fragment, so this must run after InitializeComponent.
				Title = TabPickedOnWavePage.Title,
				ImageSource = TabPickedOnWavePage.Icon
			};


			CurrentPage = TabPickedOnWavePageA;
		}

		/// <summary>
		/// Looked up again on each access rather than cached.
		/// </summary>
		private PickingFragment TabPickedOnWavePage => TabPickedOnWavePageA.GetChild<PickingFragment>();
		public string Color { get; } = UiConstants.PrimaryHexColor;

		private static DataTemplate CreateMoveToBinTemplate()
		{
			return new DataTemplate(() =>
			{
				var viewCell = new BaseViewCell();

				var label = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
				};
				label.SetBinding(Label.TextProperty, ".");

				var tapGesture = new TapGestureRecognizer();
				// The source is the cell itself, so the path climbs to the parent's context, where
				// the command lives; the item's own context would not resolve it.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("Parent.BindingContext.MoveToBinSelectedCommand", source: viewCell));
				// "." passes the tapped item itself as the command argument.
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				label.GestureRecognizers.Add(tapGesture);

				viewCell.View = label;
				return viewCell;
			});
		}

		private static DataTemplate CreateMoveToBinGridTemplate()
		{
			return new DataTemplate(() =>
			{
				var viewCell = new BaseViewCell();

				var grid = new Grid
				{
					Margin = new Thickness(0, 10)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var stackLayout = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.Fill
				};
				Grid.SetRow(stackLayout, 0);
				Grid.SetColumn(stackLayout, 0);

				var tapGesture = new TapGestureRecognizer();
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("Parent.BindingContext.MoveToBinSelectedCommand", source: viewCell));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				// Here the tap sits on the filling stack layout, so taps beside the text also
				// fire, unlike the label-only template.
				stackLayout.GestureRecognizers.Add(tapGesture);

				var label = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
				};
				label.SetBinding(Label.TextProperty, ".");

				stackLayout.Children.Add(label);
				grid.Children.Add(stackLayout);

				viewCell.View = grid;
				return viewCell;
			});
		}
	}
}
