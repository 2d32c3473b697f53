/*
 * Shows a yes/no question through the messaging service and turns its callback into an awaitable
 * bool, with button captions that callers can override.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FormsToolkit;

namespace Obbezo.WM.Classses
{
    public static class DisplayClass
    {
        /// <summary>
        /// The task stays pending until the displayed question's OnCompleted callback fires, and
        /// the bool that callback passes is returned.
        /// </summary>
        public static async Task<bool> PromptQuestion(string QuestionText, string TitleText, string OverrideYesText = "Yes", string OverrideNoText = "No")
        {

            var proceedTaskCompletion = new TaskCompletionSource<bool>();

            try
            {



                MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
                {
                    Title = TitleText,

                    Question = QuestionText,

                    Positive = OverrideYesText,

                    Negative = OverrideNoText,

                    OnCompleted = proceed =>
                    {

                        proceedTaskCompletion.TrySetResult(proceed);

                    }

                });



                return await proceedTaskCompletion.Task;

            }

            catch (Exception ex)
            {
                // Any exception from sending the message or awaiting the answer goes to the
                // resolved IErrorHandler with an empty context string and is reported as a No
                // answer.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                return false;

            }

        }
    }
}
