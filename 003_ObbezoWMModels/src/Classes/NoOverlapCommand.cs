/*
 * Wraps a Xamarin.Forms Command so that it reports itself as not executable while a run is in
 * progress. Handlers attached to CanExecuteChanged are forwarded to the inner command, so its
 * ChangeCanExecute notifies them each time the running flag flips.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Obbezo.WM.Models.Classes
{
    public class NoOverlapCommand : ICommand
    {
        private bool IsRunning = false;
        private Xamarin.Forms.Command Command;
        public NoOverlapCommand(Action action)
        {
            Command = new Xamarin.Forms.Command(action);
        }
        public NoOverlapCommand(Action<object> action)
        {
            Command = new Xamarin.Forms.Command(action);
        }
        public NoOverlapCommand(Xamarin.Forms.Command command)
        {
            Command = command;
        }

        public event EventHandler CanExecuteChanged
        {
            add { Command.CanExecuteChanged += value; }
            remove { Command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return !IsRunning && Command.CanExecute(parameter);
        }

        public async void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                //raise the running flag
                IsRunning = true;
                // Makes bound controls re-query CanExecute, which now returns false because the
                // flag is raised.
                Command.ChangeCanExecute();
                try
                {
                    Command.Execute(parameter);
                    // Keeps the flag raised for another 100 ms after the inner action returns, so
                    // CanExecute rejects repeated taps in that window.
                    await Task.Delay(100);
                }
                finally
                {
                    //clear the running flag
                    IsRunning = false;
                    Command.ChangeCanExecute();
                }
            }
        }
    }
}
