/*
 * A FreshMvvm page model that holds no state and hands the view-disappearing event straight to its
 * base class.
 */
using System;
using FreshMvvm;
using DorveLor.Core.Pages;

namespace DorveLor.Core.PageModels
{
    class LoadingPageModel : FreshBasePageModel
    {
        public LoadingPageModel()
        {
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
        }
    }
}
