using System.ComponentModel;
using Xamarin.Forms;

namespace Obbezo.WM.Models.Classes;

/// <summary>
/// A MAUI Command whose CanExecute can be re-queried automatically whenever a given object raises
/// PropertyChanged.
/// </summary>
public class RelayCommand : Command
{
   public RelayCommand(Action<object> execute)
      : base(execute)
   {
   }

   public RelayCommand(Action execute)
      : this((o) => { execute(); })
   {
   }

   /// <summary>
   /// When propertyChangedSender is given, any property change on it, whichever property, makes bound controls re-ask
   /// canExecute. The handler is never removed, so the command lives as long as propertyChangedSender does.
   /// </summary>
   public RelayCommand(Action<object> execute, Func<object, bool> canExecute, INotifyPropertyChanged propertyChangedSender = null)
      :base(execute, canExecute)
   {
      if (propertyChangedSender != null)
      {
         propertyChangedSender.PropertyChanged += (a, c) => { ChangeCanExecute(); };
      }
   }

   /// <summary>
   /// Parameterless overload; the command parameter is discarded before calling execute and
   /// canExecute.
   /// </summary>
   public RelayCommand(Action execute, Func<bool> canExecute, INotifyPropertyChanged propertyChangedSender = null)
      : this((o) => { execute(); }, (o) => { return canExecute(); }, propertyChangedSender)
   {
   }
}
