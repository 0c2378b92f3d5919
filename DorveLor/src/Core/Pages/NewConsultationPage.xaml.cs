/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time; a tap gesture
 * on the page moves input focus to the patient family dropdown.
 */
using Torretec.Common;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.CustomControls;
using Torretec.Common.FormBuilder.Models;
using PCLStorage;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using File = System.IO.File;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewConsultationPage : ContentPage
    {
        
        public NewConsultationPage()
        {
            // Builds the XAML-defined controls and assigns fields such as patientFamilyDropdown,
            // which the tap handler needs.
            InitializeComponent();
        }

       

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Redirects the tap to the dropdown by focusing it.
            patientFamilyDropdown.Focus();
        }
    }
}
