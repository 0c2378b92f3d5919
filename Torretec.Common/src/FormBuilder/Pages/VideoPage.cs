/*
 * Builds the video page in code: a label for the file path plus Play, Record and Close buttons.
 * All of them bind by property name to VideoPageModel, so renaming a page-model property breaks
 * the binding silently.
 */
using Xamarin.Forms;

namespace Torretec.Common.FormBuilder.Pages
{
    /// <summary>
    /// The page of VideoPageModel: the file, Play, Record and Close.
    /// </summary>
    public class VideoPage : ContentPage
    {
        public VideoPage()
        {
            Title = "Video";
            var file = new Label { HorizontalTextAlignment = TextAlignment.Center };
            file.SetBinding(Label.TextProperty, "FilePath");
            var play = new Button { Text = "Play" };
            play.SetBinding(Button.CommandProperty, "PlayCommand");
            // Play is hidden while HasVideo is false, that is, while no path is set.
            play.SetBinding(IsVisibleProperty, "HasVideo");
            var record = new Button { Text = "Record video" };
            record.SetBinding(Button.CommandProperty, "RecordCommand");
            var close = new Button { Text = "Close" };
            close.SetBinding(Button.CommandProperty, "CloseCommand");
            Content = new StackLayout { Padding = 20, Children = { file, play, record, close } };
        }
    }
}
