/*
 * Plain data classes for scheduled bookings: a container holds two lists, one of summary entries
 * carrying only a start time and one of table rows giving a time window with a count of available
 * bookings. The classes hold no logic and enforce no rules.
 */
using DLToolkit.Forms.Controls;
using Plugin.Connectivity;
using DorveLor.Core.Helpers;
using PCLStorage;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Timers;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Shapes;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using FFImageLoading;
using Rg.Plugins.Popup.Contracts;

namespace DorveLor.Core.Views.Popup
{
    public class JSONScheduledBookings
    {
        /// <summary>
        /// Neither list is initialized, so each stays null until assigned; check before iterating.
        /// </summary>
        public List<JSONScheduledBookingsSumary> Summary { get; set; }
        public List<JSONScheduledBookingsTableData> TableData { get; set; }
    }
    public class JSONScheduledBookingsSumary
    {
        public DateTime Start { get; set; }
    }
    public class JSONScheduledBookingsTableData
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Nothing here bounds this count or checks that EndTime falls after StartTime.
        /// </summary>
        public int AvailableBookings { get; set; }
    }
}
