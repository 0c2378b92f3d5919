/*
 * Builds Xamarin.Forms templates for pages and defines a singleton that runs startup strategies.
 * The header template is a list cell with a bound image and caption above a one-unit separator.
 * The loading template lays an overlay over the page content. The bindings go by property name, so
 * the binding context must expose ButtonBarImageSource and PageHeader, and the templated page must
 * expose MasterLoading. BootstrapRunner's single instance holds an ordered list of strategies that
 * Initialise awaits one by one.
 */
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using DorveLor.Core.Controls;
using DorveLor.Core.Pages;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using SQLite;

namespace DorveLor
{
    public partial class App : Application
    {
        internal DataTemplate CreatePageHeaderTemplate()
        {
            // The factory runs for each header cell the list creates, so every cell gets its own
            // views; the PrimaryColor resource is looked up at that moment, and the dictionary
            // indexer throws if the key is absent.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical
                };

                // Width and height both use the platform size, giving a square box; on platforms
                // other than iOS and Android it is 0 by 0.
                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = GetHeaderImageSize(),
                    WidthRequest = GetHeaderImageSize()
                };
                image.SetBinding(Image.SourceProperty, new Binding("ButtonBarImageSource"));
                layout.Children.Add(image);

                var label = new Label
                {
                    TextColor = (Color)Resources["PrimaryColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                label.SetBinding(Label.TextProperty, new Binding("PageHeader"));
                layout.Children.Add(label);

                // No colour is set here, so the separator keeps the BoxView default colour.
                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(separator);

                cell.View = layout;
                return cell;
            });
        }

        internal ControlTemplate CreateLoadingPageTemplate()
        {
            return new ControlTemplate(() =>
            {
                // Both children share the grid's single cell; the overlay, added second, is drawn
                // above the page content.
                var grid = new Grid();

                var presenter = new ContentPresenter
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grid.Children.Add(presenter);

                var overlay = new LoadingOverlay
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };
                // TemplateBinding reads MasterLoading from the page the template is applied to, so
                // changing that property shows or hides the overlay.
                overlay.SetBinding(LoadingOverlay.LoadingProperty, new TemplateBinding("MasterLoading"));
                overlay.SetValue(LoadingOverlay.IsAnimatedProperty, false);
                overlay.SetValue(LoadingOverlay.ProgressTextProperty, "Loading...");
                grid.Children.Add(overlay);

                return grid;
            });
        }

        /// <summary>
        /// iOS gets 20 and Android gets 30; any other platform gets 0.
        /// </summary>
        private static double GetHeaderImageSize()
        {
            if (Device.RuntimePlatform == Device.iOS)
                return 20d;
            if (Device.RuntimePlatform == Device.Android)
                return 30d;
            return 0d;
        }
    }

    public class BootstrapRunner
    {
        /// <summary>
        /// The list is public and mutable, so strategies can be added or reordered before
        /// Initialise runs; list order is execution order.
        /// </summary>
        public List<Torretec.Interfaces.Strategy.IStrategy> Strategies;

        public static BootstrapRunner Instance { get { return _instance; } }
        private BootstrapRunner()
        {
            Strategies = new List<Torretec.Interfaces.Strategy.IStrategy>()
            {
                new Bootstrap.SetupContainer(),
                new Bootstrap.SetupDatabase(),
                new Bootstrap.RegisterMessages(),
                new Bootstrap.SetupIdentityConfiguration(),
                new Bootstrap.SetupDatabaseMapping(),
                new Bootstrap.SetupCustomUploadSyncActions(),
                new Bootstrap.SetupCustomDownloadSyncActions(),
                new Bootstrap.SetupDatabaseMigrations()
            };
        }

        /// <summary>
        /// Each strategy is awaited before the next starts, and the background flag is passed
        /// unchanged to all of them; an exception from one skips the rest and surfaces to the
        /// caller.
        /// </summary>
        public async Task Initialise(bool background = false)
        {
            foreach (Torretec.Interfaces.Strategy.IStrategy s in Strategies)
                await s.Run(background);
        }

        /// <summary>
        /// The static field initializer creates the instance, so the private constructor runs once
        /// and Instance does not return null.
        /// </summary>
        private static BootstrapRunner _instance = new BootstrapRunner();     
    }
}
