/*
 * Asks the user to pick a courier for a despatch and, for couriers of the RenleLin account service
 * type, collects extra options from a modal page. Couriers come from the local repository, and the
 * choice is made through a blocking question sent over the messaging service. A
 * TaskCompletionSource holds the method until that question or the modal page is finished. The
 * outcome, including the courier count, is packed into a CourierResults.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FormsToolkit;

namespace Obbezo.WM.Classses
{
    internal class CourierHelper
    {
        /// <summary>
        /// When the repository holds no couriers, this returns at once with the given courier, an
        /// empty dictionary and the box-count flag still true. Otherwise it returns only after the
        /// user has answered. A non-empty CurrentSelectedCourier skips the list.
        /// </summary>
        public async Task<CourierResults> AskForCourier(Xamarin.Forms.INavigation navigation, string CurrentSelectedCourier)
        {
            var additionalInfoForDespatch = new Dictionary<string, string>();
            // Stays true unless the RenleLin options page closes after its callback has supplied
            // options; in that case it becomes false.
            var isEnterNumberOfBoxesAtDespatch = true;

            var cost = await AppContainer.Container.Resolve<WM.Models.Interfaces.IAsyncLocalRepository>().QueryList<Courier>();
            var couriers = (cost.Select(s => s)).ToList();
            // These are the display names offered to the user, and the selected text is later
            // matched back against Description.
            var listOfCouriers = (couriers.Select(s => s.Description)).ToList();

            if (couriers.Count > 0)
            {

                // This extra choice comes after the real couriers. Picking it is not a Cancel, so
                // the text "No Courier" itself is returned as the selected courier.
                listOfCouriers.Add("No Courier");

                // Completed by whichever callback finishes the interaction. Awaiting it at the end
                // keeps the method from returning before the user is done.
                var tcs = new TaskCompletionSource<bool>();

                if (string.IsNullOrEmpty(CurrentSelectedCourier))
                {

                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
                    {
                        Title = "Select Courier",
                        Cancel = "Cancel",
                        Items = listOfCouriers.ToArray(),
                        OnCompleted = async result =>
                        {
                            if (result != "Cancel")
                            {
                                // Assigning the captured parameter here changes the value the
                                // method returns once tcs completes.
                                CurrentSelectedCourier = result;

                                if (couriers.Any(a => a.Description == CurrentSelectedCourier && a.DeliveryServiceTypeID == DeliveryServiceType.RenleLinAccount))
                                {
                                    bool Proceed = false;

                                    // The callback runs when the page hands back its options; it
                                    // stores them and marks Proceed.
                                    var page = new RenlelinCourierOptions((x) => { additionalInfoForDespatch = x; Proceed = true; });
                                    // Closing the page without the callback leaves Proceed false,
                                    // so the box count is still asked at despatch and tcs gets
                                    // false. For example, if the callback runs and the page then
                                    // closes, the flag becomes false and the result is true.
                                    page.Disappearing += (object s, EventArgs e) =>
                                    {
                                        isEnterNumberOfBoxesAtDespatch = !Proceed;
                                        // TrySetResult is used instead of SetResult, so a second
                                        // completion attempt is ignored rather than throwing.
                                        tcs.TrySetResult(Proceed);

                                    };
                                    await navigation.PushModalAsync(page);

                                }
                                else
                                {
                                    tcs.TrySetResult(true);
                                }

                            }
                            else
                            {
                                // Cancel clears the selection, so the caller receives an empty
                                // courier name.
                                CurrentSelectedCourier = "";
                                tcs.TrySetResult(false);
                            }

                        }
                    });
                }
                else
                {
                    // A courier already chosen skips the list but still gets the pallet options
                    // page when it is a RenleLin account.
                    if (couriers.Any(a => a.Description == CurrentSelectedCourier && a.DeliveryServiceTypeID == DeliveryServiceType.RenleLinAccount))
                    {
                        bool Proceed = false;

                        var page = new RenlelinCourierOptions((x) => { additionalInfoForDespatch = x; Proceed = true; });
                        page.Disappearing += (object s, EventArgs e) =>
                        {
                            isEnterNumberOfBoxesAtDespatch = !Proceed;
                            tcs.TrySetResult(Proceed);

                        };
                        await navigation.PushModalAsync(page);

                    }
                    else
                    {
                        // Couriers that are not RenleLin accounts need no extra step, so the wait
                        // ends at once.
                        tcs.TrySetResult(true);
                    }

                }

                await tcs.Task;

            }

            // NumberOfCouriers counts only the repository couriers, not the added "No Courier"
            // entry.
            return new CourierResults
            {
                SelectedCourier = CurrentSelectedCourier,
                AdditionalInfo = additionalInfoForDespatch,
                IsEnterNumberOfBoxesAtDespatch = isEnterNumberOfBoxesAtDespatch,
                NumberOfCouriers = couriers.Count
            };
        }
    }

    /// <summary>
    /// Plain carrier for the outcome of AskForCourier. AdditionalInfo stays empty unless the
    /// RenleLin options page supplied a dictionary.
    /// </summary>
    internal class CourierResults
    {
        public string SelectedCourier { get; set; }

        public Dictionary<string, string> AdditionalInfo { get; set; }
        public bool IsEnterNumberOfBoxesAtDespatch { get; set; }

        public int NumberOfCouriers { get; set; }
    }

}
