/*
 * Declares an Autofac factory delegate that creates this view model from a given DespatchSOPVM.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Autofac;
using Acr.UserDialogs;
using Obbezo.WM.Models.SOP;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {

        #region Autofac Factory

        /// <summary>
        /// Autofac supplies this delegate, passing the DespatchSOPVM argument in and resolving any
        /// other constructor dependencies from the container.
        /// </summary>
        public delegate DespatchSOPPickedVM Factory(DespatchSOPVM despatchSOPVM);

        #endregion

    }
}
