// Stand-in for FreshMvvm's FreshBasePageModel: the page model base the app's page models derive from.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public Page CurrentPage { get; set; }

        public FreshBasePageModel PreviousPageModel { get; set; }

        internal string CurrentNavigationServiceName { get; set; } = FreshNavigationContainer.DefaultNavigationServiceName;

        public virtual void Init(object initData)
        {
        }

        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void BindPage(Page page)
        {
            CurrentPage = page;
            CoreMethods = new PageModelCoreMethods(page, this);
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}
