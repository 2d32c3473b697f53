/*
 * Shows the server-reported state of three services and can ask the server to start the print
 * service. The constructor starts Refresh without awaiting it. Each status setter raises a
 * property change, so bound labels update as each answer arrives.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	/// <summary>
	/// The status of the server's print service, spooler and updater service, as the server reports
	/// them; the print service can be started from here.
	/// </summary>
	public class PrintServiceStatusVM : WHNavigationViewModel
	{
		/// <summary>
		/// These names are sent as they stand to GetServiceStatus and StartService.
		/// </summary>
		public string PrintServiceName => "Obbezo WebAPI Service 200c";
		public string SpoolerServiceName => "Spooler";
		public string UpdaterServiceName => "Obbezo Updater Service";
		public string StartPrintServiceButtonText => "Start Print Service";

		private string _PrintServiceStatus;
		public string PrintServiceStatus { get => _PrintServiceStatus; set { _PrintServiceStatus = value; OnPropertyChanged(); } }

		private string _SpoolerStatus;
		public string SpoolerStatus { get => _SpoolerStatus; set { _SpoolerStatus = value; OnPropertyChanged(); } }

		private string _UpdaterServiceStatus;
		public string UpdaterServiceStatus { get => _UpdaterServiceStatus; set { _UpdaterServiceStatus = value; OnPropertyChanged(); } }

		public PrintServiceStatusVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
		{
			_ = Refresh();
		}

		public ICommand OnRefreshCommand => new Command(async () => await Refresh());

		public ICommand OnStartPrintServiceCommand => new Command(async () =>
		{
			// The print status then shows the reply to the start request, not a fresh status
			// query.
			PrintServiceStatus = await Status(() => DataService.StartService(PrintServiceName));
		});

		async Task Refresh()
		{
			// The queries run one after another; a failed one becomes its error text and the rest
			// still run.
			PrintServiceStatus = await Status(() => DataService.GetServiceStatus(PrintServiceName));
			SpoolerStatus = await Status(() => DataService.GetServiceStatus(SpoolerServiceName));
			UpdaterServiceStatus = await Status(() => DataService.GetServiceStatus(UpdaterServiceName));
		}

		/// <summary>
		/// The server's answer as text; a failed call shows its error instead.
		/// </summary>
		async Task<string> Status(Func<Task<Models.Web.HttpResponse>> call)
		{
			try
			{
				// Backslashes and surrounding quotes are removed, so a body of "\"Running\"" shows
				// as Running; a null Content gives null.
				return (await call()).Content?.Replace("\\", "").Trim('"');
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}
	}
}
