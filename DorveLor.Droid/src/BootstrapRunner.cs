/*
 * Sets up the Android-side plugins: cached images, phone auto-dial, dialogs, a card payment
 * handler registered in the IoC container, the common library with a sound folder under the public
 * Music directory, and popups. It takes the hosting activity and is called from the main
 * activity's OnCreate before the Forms app loads.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms.Platform;
using System;
using System.Collections.Generic;
using System.IO;

namespace DorveLor.Droid
{
	public static class BootstrapRunner
	{
		public static void Run(Android.App.Activity act, Android.OS.Bundle bundle)
		{

			#region Plugin Setup

			//CachedImageRenderer
			CachedImageRenderer.Init(true);

			//Messaging
			Plugin.Messaging.CrossMessaging.Current.Settings().Phone.AutoDial = true;

			//UserDialogs
			UserDialogs.Init(act);


			#region Plugin.PeachPayments Setup
			
			bool isPeachPaymentsUssd = true;
            
            String schemeName = "covidprodpeachpayment";

                            FreshTinyIoC.FreshTinyIoCContainer.Current
                    .Register<Torretec.Interfaces.IPeachPayment, Torretec.PeachPayment.Android.TorretecPeachPayment>(
                    new Torretec.PeachPayment.Android.TorretecPeachPayment(act, schemeName + "://result",
                    new List<string>
                    {
                        //only enable Visa and MasterCard
                        //you can check available card brands api
                        "VISA",
                        "MASTER",
                    }, isPeachPaymentsUssd));


            #endregion

            #region Register Interfaces

            Torretec.Common.Droid.TorretecCommon.Init(
                System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic).AbsolutePath, "CYVOVANSound")
                , act, "Teledok");

            #endregion 

            Rg.Plugins.Popup.Popup.Init(act);

            #endregion
        }
    }
}
