/*
 * Prepares an internal stock issue or return and hands it to the issue screen. The constructor
 * creates a fresh header and attaches the optional job, and a non-null job sets
 * IsProjectIssueReturn. LoadData fills InternalAreas from the data service and preselects a
 * default area that depends on whether a job is attached. The Issue and Return commands both run
 * OnContinue, which checks the header and pushes an ImmediateIssue page wrapping a new
 * InternalIssue built from the same header object. Exceptions are passed to the error handler
 * resolved from AppContainer, not rethrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.Models.Objects.Issue;
using Obbezo.WM.Models.Objects.Issue.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Stock.Requests;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.IssueReturn;
using Obbezo.WM.Views.JobCosting;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Issue
{
  public class BeginInternalIssueVM : WHNavigationViewModel
  {
    /// <summary>
    /// An Autofac delegate factory: callers pass only the job, and the container supplies the
    /// services.
    /// </summary>
    public delegate BeginInternalIssueVM Factory(SiJcJob oSiJcJob);

    private Models.Objects.Issue.InternalIssueHeader _iIH;
    public Models.Objects.Issue.InternalIssueHeader InternalIssueHeader
    {
      get => _iIH;
      private set
      {
        if (Equals(_iIH, value))
          return;

        _iIH = value;
        OnPropertyChanged(nameof(InternalIssueHeader));
      }
    }

    private bool _isProjectIssueReturn;

    public bool IsProjectIssueReturn
    {
      get => _isProjectIssueReturn;
      set
      {
        if (_isProjectIssueReturn == value)
          return;

        _isProjectIssueReturn = value;
        OnPropertyChanged(nameof(IsProjectIssueReturn));
      }
    }

    /// <summary>
    /// A public field, not a property, so only additions and removals raise change notifications,
    /// and replacing the instance does not.
    /// </summary>
    public ObservableCollection<InternalArea> InternalAreas = new ObservableCollection<InternalArea>();


    public BeginInternalIssueVM(Models.JobCosting.SiJcJob oSiJcJob, IWABDataService ds, IAsyncLocalRepository repo,
      IErrorHandler errorHandler) : base(
      ds, repo, errorHandler)
    {
      try { 
      
        InternalIssueHeader = new Models.Objects.Issue.InternalIssueHeader();
        InternalIssueHeader.SiJcJob = oSiJcJob;
        if (InternalIssueHeader.SiJcJob != null)
        {
          IsProjectIssueReturn = true;
        }
      }
      catch (Exception e)
      {
        
        // The handler is resolved from the static container here and in every catch below, not
        // taken from the injected errorHandler argument.
        AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
      }
    }


    public async Task LoadData()
    {
      try
      {
        await LoadAction(async () =>
        {
          try
          {
            var intAreas = await DataService.GetInternalAreasAsync();
            foreach (var ia in intAreas)
            {
              InternalAreas.Add(ia);

              // No job uses IsDefault areas and a job uses IsJCDefault areas. If several areas
              // match, the last one in the returned order wins. For example, with areas A and B
              // both IsDefault and no job, B is selected.
              if ((ia.IsDefault && InternalIssueHeader.SiJcJob == null) ||
                  (ia.IsJCDefault && InternalIssueHeader.SiJcJob != null))
              {
                  InternalIssueHeader.InternalArea = ia;
              }
            }
          }
          catch (Exception e)
          {
            
            AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
          }
        }, "Loading Internal Areas");
      }
      catch (Exception e)
      {
        
        AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
      }
    }


    /// <summary>
    /// Each read of these properties creates a new Command instance.
    /// </summary>
    public ICommand OnSelectProjectHeaderCommand => 
      new Command(async () => { await OnSelectProjectHeader(); });

    public ICommand OnIssueCommand => 
      new Command(async () => await OnContinue(IssueAction.Issue));

    public ICommand OnReturnCommand => 
      new Command(async () => await OnContinue(IssueAction.Return));

    private async Task OnSelectProjectHeader()
    {
      try
      {
        // SelectProjectHeader receives the same header object, so its edits show up here without
        // copying.
        await PushAsync(new SelectProjectHeader(InternalIssueHeader));
      }
      catch (Exception e)
      {
        AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
      }
    }

    private async Task OnContinue(IssueAction action)
    {
      try {
        // The action is set before validation, so a rejected attempt still leaves Action changed
        // on the header.
        InternalIssueHeader.Action = action; 

        if (string.IsNullOrEmpty(InternalIssueHeader.Reference))
        {
          RequestAlert("Validation Failed", "A Reference must be entered.",
            "Ok", WMSoundPlayer.Sounds.Error);
          return;
        }

        if (InternalIssueHeader.InternalArea == null)
        {
          RequestAlert("Validation Failed", "An Internal Area must be selected.",
            "Ok", WMSoundPlayer.Sounds.Error);
          return;
        }

        // The local time is stamped only after both checks pass, just before navigation.
        InternalIssueHeader.IssueDate=DateTime.Now;

        await PushAsync(
          new ImmediateIssue(
            new InternalIssue(InternalIssueHeader)
          ));

      }
      catch (Exception e)
      {
        AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
      }
    }
  }
}
