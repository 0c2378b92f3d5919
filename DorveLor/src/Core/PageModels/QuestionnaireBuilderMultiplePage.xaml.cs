/*
 * Defines an event-argument type that carries one settable flag, AddStack, alongside the base
 * EventArgs.
 */
using System;
using DorveLor.Core.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Repository.Models;
using Telerik.XamarinForms.Input;
using Plugin.LocalNotifications;

namespace DorveLor.Core.PageModels
{
    public class ControlsLoadedArgs : EventArgs
    {
        public bool AddStack { get; set; }
    }

}
