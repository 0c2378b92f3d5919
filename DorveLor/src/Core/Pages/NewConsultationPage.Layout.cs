/*
 * Builds the new virtual consultation screen in code and binds every input, tile and overlay by
 * property path to the page's binding context, which supplies the commands, texts and visibility
 * flags. The form stacks a family picker, a symptom editor, an onset date picker, a 3x3 grid of
 * four tappable tiles with one-unit separator lines, and a submit button inside a scroll view. The
 * static helpers only build views and attach tap gestures; they keep no state. Colours and
 * converters come from the application's resource dictionary, so those keys must exist when the
 * page is built.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Lottie.Forms;
using Torretec.Common.FormBuilder.CustomControls;
using DorveLor.Core.Controls;
using Xamarin.Forms;

namespace DorveLor.Core.Pages
{
    public partial class NewConsultationPage : ContentPage
    {
        /// <summary>
        /// The only control kept in a field; every other view is a local inside
        /// InitializeComponent.
        /// </summary>
        private BindablePicker patientFamilyDropdown;

        /// <summary>
        /// The symptom editor's enabled state and the submit button's visibility use the same
        /// WorkFlowId binding, converter and parameter "0", so both change together. The upload
        /// overlay is added to the root grid after the scroll view, so when visible it draws over
        /// the whole form.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "New Virtual Consultation";

            var cancelItem = new ToolbarItem
            {
                Text = "Cancel",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            cancelItem.SetBinding(MenuItem.CommandProperty, "CancelCommand");
            ToolbarItems.Add(cancelItem);

            var formLayout = new StackLayout
            {
                Padding = new Thickness(5, 5, 5, 0),
                BackgroundColor = (Color)FindResource("LightGrayColor"),
                Spacing = 0
            };

            // Patient family selection
            var familyLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            familyLayout.SetBinding(VisualElement.IsVisibleProperty, "HasPatientFamily");

            var familyImage = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                DownsampleToViewSize = true,
                HeightRequest = 25,
                WidthRequest = 25,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "people_blue"
            };
            familyImage.Transformations.Add(new CircleTransformation());
            familyLayout.Children.Add(familyImage);

            patientFamilyDropdown = new BindablePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            patientFamilyDropdown.SetBinding(BindablePicker.ItemsSourceProperty, "PatientFamily");
            patientFamilyDropdown.SetBinding(BindablePicker.SelectedValueProperty, "SelectedPatientFamilyId");
            familyLayout.Children.Add(patientFamilyDropdown);
            formLayout.Children.Add(familyLayout);

            // Symptoms
            formLayout.Children.Add(new Label
            {
                Text = "Please describe your symptoms below:",
                TextColor = (Color)FindResource("PrimaryBlue"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(5),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });

            var symptomsEditor = new Editor
            {
                HeightRequest = 50,
                Keyboard = Keyboard.Text,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            symptomsEditor.SetBinding(Editor.TextProperty, "ConsultancyMetaData.SymptonDescription");
            symptomsEditor.SetBinding(VisualElement.IsEnabledProperty, new Binding(
                "ConsultancyMetaData.WorkFlowId",
                converter: (IValueConverter)FindResource("ValueParamComparerConverter"),
                converterParameter: "0"));
            formLayout.Children.Add(symptomsEditor);

            // Onset date
            formLayout.Children.Add(new Label
            {
                Text = "Onset date of symptoms",
                TextColor = (Color)FindResource("PrimaryBlue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.StartAndExpand
            });

            var onsetDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
                Format = "yyyy-MM-dd"
            };
            onsetDatePicker.SetBinding(DatePicker.DateProperty, "ConsultancyMetaData.OnsetDate");
            formLayout.Children.Add(onsetDatePicker);

            // Action tiles
            var tilesContainer = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)FindResource("SecondaryBlue")
            };

            var tilesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5)
            };
            tilesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tilesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            tilesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tilesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tilesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            tilesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Practitioner availability tile
            var practitionerTile = CreateTile(0, 0, "PractitionerAvailableCommand", null);
            var practitionerGrid = CreateTileGrid();
            practitionerGrid.Children.Add(
                CreateCornerLayout(CreateCornerBadge("help", "PractitionerAvailableCommand", null)), 0, 2, 0, 2);

            var practitionerIcons = new StackLayout { Orientation = StackOrientation.Horizontal };
            FillAbsoluteLayout(practitionerIcons);

            var patientImage = CreateTileImage("people_blue");
            patientImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                "PractitionerAvailable",
                converter: (IValueConverter)FindResource("InverseBoolConverter")));
            practitionerIcons.Children.Add(patientImage);

            var doctorImage = CreateTileImage("doctor_blue");
            doctorImage.SetBinding(VisualElement.IsVisibleProperty, "PractitionerAvailable");
            practitionerIcons.Children.Add(doctorImage);

            var practitionerIconArea = CreateIconArea(50);
            practitionerIconArea.Children.Add(practitionerIcons);

            var practitionerText = new Label { HorizontalTextAlignment = TextAlignment.Center };
            practitionerText.SetBinding(Label.TextProperty, "PractitionerAvailableText");

            practitionerGrid.Children.Add(CreateCenterLayout(practitionerIconArea, practitionerText), 0, 2, 0, 2);
            practitionerTile.Content = practitionerGrid;
            tilesGrid.Children.Add(practitionerTile);

            // Picture / file tile
            var pictureTile = CreateTile(0, 2, "ConsultancyFileAction", "Picture");
            var pictureGrid = CreateTileGrid();

            var pictureCountLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            pictureCountLabel.SetBinding(Label.TextProperty, "sPictureCount");
            AbsoluteLayout.SetLayoutBounds(pictureCountLabel, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(pictureCountLabel, AbsoluteLayoutFlags.PositionProportional);
            pictureGrid.Children.Add(CreateCornerLayout(pictureCountLabel), 0, 2, 0, 2);

            var pictureIcons = new StackLayout { Orientation = StackOrientation.Horizontal };
            FillAbsoluteLayout(pictureIcons);
            pictureIcons.Children.Add(CreateTileImage("image_blue.png"));
            pictureIcons.Children.Add(CreateTileImage("files_blue.png"));

            var pictureIconArea = CreateIconArea(100);
            pictureIconArea.Children.Add(pictureIcons);

            pictureGrid.Children.Add(CreateCenterLayout(pictureIconArea, new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Add file / Take a picture"
            }), 0, 2, 0, 2);
            pictureTile.Content = pictureGrid;
            tilesGrid.Children.Add(pictureTile);

            // Video tile
            var videoTile = CreateTile(2, 0, "ConsultancyFileAction", "Video");
            var videoGrid = CreateTileGrid();

            var deleteVideoBadge = CreateCornerBadge("delete_file.png", "ConsultancyDeleteFileAction", "Video");
            deleteVideoBadge.SetBinding(VisualElement.IsVisibleProperty, CreateFileExistsBinding("ConsultancyVideoFile.DigitalCabinetDocument.FilePath"));
            videoGrid.Children.Add(CreateCornerLayout(deleteVideoBadge), 0, 2, 0, 2);

            var videoImage = CreateTileImage("video_blue.png");
            FillAbsoluteLayout(videoImage);

            var videoCompletedImage = new Image
            {
                InputTransparent = true,
                Source = "completed.png",
                Aspect = Aspect.AspectFit,
                HeightRequest = 20
            };
            videoCompletedImage.SetBinding(VisualElement.IsVisibleProperty, CreateFileExistsBinding("ConsultancyVideoFile.DigitalCabinetDocument.FilePath"));
            AbsoluteLayout.SetLayoutBounds(videoCompletedImage, new Rectangle(1, 1, 20, 20));
            AbsoluteLayout.SetLayoutFlags(videoCompletedImage, AbsoluteLayoutFlags.PositionProportional);

            var videoIconArea = CreateIconArea(50);
            videoIconArea.Children.Add(videoImage);
            videoIconArea.Children.Add(videoCompletedImage);

            videoGrid.Children.Add(CreateCenterLayout(videoIconArea, new Label { Text = "Record a video" }), 0, 2, 0, 2);
            videoTile.Content = videoGrid;
            tilesGrid.Children.Add(videoTile);

            // Voice note tile
            var voiceNoteTile = CreateTile(2, 2, "ConsultancyFileAction", "VoiceNote");
            var voiceNoteGrid = CreateTileGrid();

            var recordingStatusLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            recordingStatusLabel.SetBinding(Label.TextProperty, "RecordingStatus");
            AbsoluteLayout.SetLayoutBounds(recordingStatusLabel, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(recordingStatusLabel, AbsoluteLayoutFlags.PositionProportional);

            var deleteVoiceNoteBadge = CreateCornerBadge("delete_file.png", "ConsultancyDeleteFileAction", "VoiceNote");
            deleteVoiceNoteBadge.SetBinding(VisualElement.IsVisibleProperty, CreateFileExistsBinding("ConsultancyVoiceNoteFile.DigitalCabinetDocument.FilePath"));

            voiceNoteGrid.Children.Add(CreateCornerLayout(recordingStatusLabel, deleteVoiceNoteBadge), 0, 2, 0, 2);

            var recordingStateImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                WidthRequest = 50
            };
            recordingStateImage.SetBinding(Image.SourceProperty, "RecordingStateImage");
            FillAbsoluteLayout(recordingStateImage);

            var voiceNoteIconArea = CreateIconArea(50);
            voiceNoteIconArea.Children.Add(recordingStateImage);

            voiceNoteGrid.Children.Add(CreateCenterLayout(voiceNoteIconArea, new Label { Text = "Record a voice note" }), 0, 2, 0, 2);
            voiceNoteTile.Content = voiceNoteGrid;
            tilesGrid.Children.Add(voiceNoteTile);

            // File loading overlay
            var fileLoadingLayout = new StackLayout
            {
                InputTransparent = true,
                BackgroundColor = Color.FromHex("#B3D3D3D3"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            fileLoadingLayout.SetBinding(VisualElement.IsVisibleProperty, "FileLoading");
            fileLoadingLayout.Children.Add(new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsEnabled = true,
                IsRunning = true,
                Color = (Color)FindResource("PrimaryColor")
            });
            tilesGrid.Children.Add(fileLoadingLayout, 0, 3, 0, 3);

            tilesContainer.Children.Add(tilesGrid);
            formLayout.Children.Add(tilesContainer);

            // Submit
            var requestButton = new Button
            {
                BackgroundColor = (Color)FindResource("PrimaryBlue"),
                TextColor = Color.White,
                Text = "Request virtual consultation",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            requestButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                "ConsultancyMetaData.WorkFlowId",
                converter: (IValueConverter)FindResource("ValueParamComparerConverter"),
                converterParameter: "0"));
            requestButton.SetBinding(Button.CommandProperty, "ConfirmConsultancyRequest");
            formLayout.Children.Add(requestButton);

            // Upload overlay
            var uploadingLayout = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = new Color(0, 0, 0, 0.8),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            uploadingLayout.SetBinding(VisualElement.IsVisibleProperty, "BusyUploading");

            uploadingLayout.Children.Add(new Label
            {
                BackgroundColor = Color.FromHex("#E74C3C"),
                Text = "Uploading data...",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                HeightRequest = 40,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            var loadingTextLabel = CreateUploadLabel();
            loadingTextLabel.SetBinding(Label.TextProperty, "LoadingText");
            uploadingLayout.Children.Add(loadingTextLabel);

            var uploadProgressLabel = CreateUploadLabel();
            uploadProgressLabel.SetBinding(Label.TextProperty, "UploadProgress");
            uploadingLayout.Children.Add(uploadProgressLabel);

            uploadingLayout.Children.Add(new AnimationView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Animation = "data.json",
                AutoPlay = true,
                RepeatMode = RepeatMode.Reverse
            });

            var rootGrid = new Grid();
            rootGrid.Children.Add(new ScrollView { Content = formLayout });
            rootGrid.Children.Add(uploadingLayout);

            Content = rootGrid;
        }

        private static object FindResource(string key)
        {
            // The dictionary indexer throws on an unknown key, and callers cast the result, so a
            // key holding the wrong type also fails.
            return Application.Current.Resources[key];
        }

        private static Binding CreateFileExistsBinding(string path)
        {
            // Shows the delete badges and the video completed mark from the state of the file
            // path.
            return new Binding(path, converter: (IValueConverter)FindResource("InverseNullOrEmptyConverter"));
        }

        /// <summary>
        /// Places the tile in a cell of the tiles grid; rows and columns 0 and 2 are the star-sized
        /// cells, and 1 holds the separators.
        /// </summary>
        private static Frame CreateTile(int row, int column, string commandPath, string commandParameter)
        {
            var tile = new Frame
            {
                Padding = new Thickness(1),
                Margin = new Thickness(0),
                HasShadow = true
            };
            Grid.SetRow(tile, row);
            Grid.SetColumn(tile, column);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // The practitioner tile passes null and so sends no parameter; the other tiles send
            // "Picture", "Video" or "VoiceNote" to one shared command.
            if (commandParameter != null)
                tap.CommandParameter = commandParameter;
            tile.GestureRecognizers.Add(tap);

            return tile;
        }

        private static Grid CreateTileGrid()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Children are added spanning both rows and both columns, so a tile's corner layout
            // and centre layout overlap across the whole tile.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            return grid;
        }

        private static AbsoluteLayout CreateCornerLayout(params View[] children)
        {
            var layout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            foreach (var child in children)
                layout.Children.Add(child);
            return layout;
        }

        private static Frame CreateCornerBadge(string imageSource, string commandPath, string commandParameter)
        {
            var badge = new Frame
            {
                Padding = new Thickness(1),
                HasShadow = true,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.End,
                Content = new Image { Source = imageSource, Aspect = Aspect.AspectFit }
            };
            // Proportional position (0, 0) pins the badge to the top-left corner; the count and
            // status labels use (1, 0) for the top-right corner.
            AbsoluteLayout.SetLayoutBounds(badge, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(badge, AbsoluteLayoutFlags.PositionProportional);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            if (commandParameter != null)
                tap.CommandParameter = commandParameter;
            badge.GestureRecognizers.Add(tap);

            return badge;
        }

        private static StackLayout CreateCenterLayout(params View[] children)
        {
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            foreach (var child in children)
                layout.Children.Add(child);
            return layout;
        }

        private static AbsoluteLayout CreateIconArea(double width)
        {
            // Height is fixed at 50, and the width fits the icons: 50 holds one 50-wide image, and
            // 100 holds the two side by side on the picture tile.
            return new AbsoluteLayout
            {
                Padding = new Thickness(0),
                WidthRequest = width,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center
            };
        }

        private static Image CreateTileImage(string source)
        {
            return new Image
            {
                Source = source,
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                WidthRequest = 50
            };
        }

        private static void FillAbsoluteLayout(View view)
        {
            // With all flags proportional, bounds (0, 0, 1, 1) make the view fill its absolute
            // layout.
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
        }

        private static Label CreateUploadLabel()
        {
            return new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }
    }
}
