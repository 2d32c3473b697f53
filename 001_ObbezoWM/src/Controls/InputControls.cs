/*
 * Builds and shows a modal input page and returns a task that completes when the user submits or
 * cancels. InputBox lays out a title, a message and an entry, plus an optional second label and
 * entry kept in static fields so that Text1InputValue can read the second value after the task
 * finishes. Submit yields the first entry's text and Cancel yields null; both pop the modal page
 * first if one is on the stack. Unless IsIgnoreTruncation is set, a barcode scanned on the page
 * overwrites the first entry.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Controls;

namespace Obbezo.WM.Controls
{
	public class InputControls
	{
		private static Label lblTitle1;
		private static Entry txtInput1;
		/// <summary>
		/// Reads the second entry created by the most recent InputBox call, and returns an empty
		/// string when that call had no second title.
		/// </summary>
		public static string Text1InputValue
		{
			get
			{
				if (txtInput1 != null)
				{
					return txtInput1.Text;
				}
				else
				{
					return "";
				}
			}
		}

		public static Task<string> InputBox (INavigation navigation, string title, string messagetext, string text, string title1 = "", string text1 = "", bool IsIgnoreTruncation = false)
		{
			// wait in this proc, until user did his input 
			var tcs = new TaskCompletionSource<string> ();

			var lblTitle = new Label { Text = title, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
			lblTitle.FontSize = Device.GetNamedSize (NamedSize.Large, lblTitle);
			var lblMessage = new Label { Text = messagetext };
			lblMessage.FontSize = Device.GetNamedSize (NamedSize.Large, lblMessage);

			var txtInput = new Entry { Text = text };
			txtInput.AutomationId = "textValue";
			txtInput.FontSize = Device.GetNamedSize (NamedSize.Large, txtInput);

			// The second field is static and shared, so each call replaces it or clears it; an
			// empty title1 resets it to null.
			if (!string.IsNullOrEmpty (title1))
			{
				lblTitle1 = new Label { Text = title1, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
				lblTitle1.FontSize = Device.GetNamedSize (NamedSize.Large, lblTitle1);

				txtInput1 = new Entry { Text = text1 };
				txtInput1.AutomationId = "narrativeValue";
				txtInput1.FontSize = Device.GetNamedSize (NamedSize.Large, txtInput1);
			}
			else
			{
				lblTitle1 = null;
				txtInput1 = null;
			}


			var submit = new StopTapButton { Text = "Submit", HorizontalOptions = LayoutOptions.FillAndExpand };
			submit.AutomationId = "SUBMIT";
			submit.Clicked += async (s, e) => {
				// get result
				var result = txtInput.Text;
				// close page

				if (navigation.ModalStack.Count > 0)
				{
					await navigation.PopModalAsync();
				}
				// TrySetResult ignores a second completion, so a later tap on either button does
				// not throw.
				tcs.TrySetResult (result);
			};

			var cancel = new StopTapButton { Text = "Cancel", HorizontalOptions = LayoutOptions.FillAndExpand };
			cancel.Clicked += async (s, e) => {
				if (navigation.ModalStack.Count > 0)
				{
					await navigation.PopModalAsync();
				}
				tcs.TrySetResult (null);
			};

			var buttons = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { cancel, submit }
			};

			var layout = new StackLayout
			{
				Padding = new Thickness(50, 100, 50,0),
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children = {
					lblTitle,
					lblMessage,
					txtInput
				}
			};

			if (lblTitle1 != null)
			{
				layout.Children.Add(lblTitle1);
				layout.Children.Add(txtInput1);
			}

			layout.Children.Add(buttons);

			// create and show page
			var page = new ScanContentPage {
				Content = layout
			};
			// The push is not awaited, so the scan handler and the focus below are set up while
			// the page is still being pushed.
			navigation.PushModalAsync (page);

			if (!IsIgnoreTruncation)
			{
				page.BarcodeScanned += (object sender, string e) => {
					txtInput.Text = e;
				};
			}
			txtInput.Focus ();

			// Only the Submit and Cancel handlers complete this task.
			return tcs.Task;
		}
	}
}
