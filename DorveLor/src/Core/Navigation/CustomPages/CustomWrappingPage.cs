/*
 * Content page with two bindable properties, BottomBarNav (a collection of INavigationItemModel)
 * and BindingTest (a string), that XAML bindings can set. Each property's propertyChanged callback
 * writes the new value back through its CLR setter. That setter compares the value with the stored
 * one before calling SetValue, so the callback and the setter do not keep calling each other.
 */
using System.Collections.ObjectModel;
using System;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace DorveLor.Core.Navigation.CustomPages
{
    public class CustomWrappingPage : ContentPage
    {
        /// <summary>
        /// Registered under the name BottomBarNav, so bindings and property-change notifications
        /// use that name rather than the static field's name.
        /// </summary>
        public static readonly BindableProperty TopNavigationBarModelProperty =
           BindableProperty.Create(propertyName: nameof(BottomBarNav), 
               returnType: typeof(ObservableCollection<INavigationItemModel>), 
               declaringType: typeof(CustomWrappingPage), 
               defaultValue: null
               , propertyChanged: (bindable, oldVal, newVal) =>
           {
               ((CustomWrappingPage) bindable).BottomBarNav =
                   (ObservableCollection<INavigationItemModel>) newVal;
           }
           );
        public ObservableCollection<INavigationItemModel> BottomBarNav
        {
           get => (ObservableCollection<INavigationItemModel>) GetValue(TopNavigationBarModelProperty);
            set
            {
                // When the propertyChanged callback calls this setter, the value is already
                // stored, so this check returns early and SetValue does not fire the callback
                // again.
                if (Equals(BottomBarNav, value)) return;
                SetValue(TopNavigationBarModelProperty, value);
                OnPropertyChanged();
            }
        }


        public static readonly BindableProperty BindingTestProperty =
           BindableProperty.Create(nameof(BindingTest), typeof(string), typeof(CustomWrappingPage), null
               , propertyChanged: (bindable, oldVal, newVal) =>
           {
               ((CustomWrappingPage) bindable).BindingTest = (string) newVal;
           }
           );
        public string BindingTest
        {
            get => (string) GetValue(BindingTestProperty);
            set
            {
                // Uses an ordinal comparison, and two nulls compare equal, so setting null again
                // when the value is already null also returns early.
                if (string.Equals(BindingTest, value, StringComparison.Ordinal)) return;
                SetValue(BindingTestProperty, value);
                OnPropertyChanged();
            }
        }
        public CustomWrappingPage()
        {
        }

        public void OnGridTapped(object sender, SelectedItemChangedEventArgs e)
        {
        }

    }
}
