/*
 * Collects the header for a stock write-off and hands it to the immediate write-off screen.
 * LoadData fills WriteOffCategories and preselects the default category on the header. The
 * write-off command checks that a reference and a category are set, stamps the header with the
 * current time, then navigates to the immediate write-off page with a new write-off request built
 * from the header.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.WriteOff;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.WriteOff;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Command = Xamarin.Forms.Command;

namespace Obbezo.WM.ViewModels.Issue
{
	public class BeginWriteOffVM : WHNavigationViewModel
	{
		WriteOffHeader mWriteOffHeader;
		public WriteOffHeader WriteOffHeader
		{
			get => mWriteOffHeader;
			private set
			{
				if (Equals(mWriteOffHeader, value)) return;

				mWriteOffHeader = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<WriteOffCategory> WriteOffCategories = new ObservableCollection<WriteOffCategory>();

		public BeginWriteOffVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
			: base(ds, repo, errorHandler)
		{
			// The header exists before LoadData runs, so the default category found there has an
			// object to be assigned to.
			WriteOffHeader = new WriteOffHeader();
		}

		public async Task LoadData() =>
			await LoadAction(async () =>
			{
				// LoadData only appends and never clears the list. If several categories are
				// flagged default, the last one listed ends up selected.
				foreach (WriteOffCategory c in await DataService.GetWriteOffCategoriesAsync())
				{
					WriteOffCategories.Add(c);
					if (c.IsDefault)
						WriteOffHeader.WriteOffCategory = c;
				}
			}, "Loading Write Off Categories");

		public ICommand OnWriteOffCommand =>
			new Command(async () =>
			{
				await OnContinue();
			});

		private async Task OnContinue()
		{
			if (string.IsNullOrEmpty(WriteOffHeader.Reference))
			{
				RequestAlert("Validation Failed", "A Reference must be entered.", "Ok", WMSoundPlayer.Sounds.Error);
				return;
			}

			if (WriteOffHeader.WriteOffCategory == null)
			{
				RequestAlert("Validation Failed", "A write off category must be selected.", "Ok", WMSoundPlayer.Sounds.Error);
				return;
			}

			// The date is stamped only after both checks pass, so it records when the user
			// continued.
			WriteOffHeader.WriteOffDate = DateTime.Now;

			await PushAsync(new ImmediateWriteOff(new Models.Objects.WriteOff.Requests.WriteOff(WriteOffHeader)));
		}

		/// <summary>
		/// Factory delegate for the container, so callers can create this view model without
		/// supplying its services.
		/// </summary>
		public delegate BeginWriteOffVM Factory();
	}
}
