using System.ComponentModel;
using Microsoft.Maui.Controls;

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
   /// When npc is given, any property change on it, whichever property, makes bound controls re-ask
   /// canExecute. The handler is never removed, so the command lives as long as npc does.
   /// </summary>
   public RelayCommand(Action<object> execute, Func<object, bool> canExecute, INotifyPropertyChanged npc = null)
      :base(execute, canExecute)
   {
      if (npc != null)
      {
         npc.PropertyChanged += (a, c) => { ChangeCanExecute(); };
      }
   }

   /// <summary>
   /// Parameterless overload; the command parameter is discarded before calling execute and
   /// canExecute.
   /// </summary>
   public RelayCommand(Action execute, Func<bool> canExecute, INotifyPropertyChanged npc = null)
      : this((o) => { execute(); }, (o) => { return canExecute(); }, npc)
   {
   }
}
