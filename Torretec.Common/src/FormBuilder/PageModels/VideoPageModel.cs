namespace Torretec.Common.FormBuilder.PageModels
{
    using System.Windows.Input;

    using FreshMvvm;
    using FreshTinyIoC;

    using Torretec.Interfaces;

    using Xamarin.Forms;

    /// <summary>
    /// Shows one video file (the path given as init data) and opens it in the device's player;
    /// without a path the user can record one first.
    /// </summary>
    public class VideoPageModel : FreshBasePageModel
    {
        public string FilePath { get; set; }

        public bool HasVideo => !string.IsNullOrEmpty(FilePath);

        public override void Init(object initData)
        {
            base.Init(initData);
            FilePath = initData as string;
        }

        public ICommand PlayCommand => new Command(() =>
        {
            if (HasVideo)
                FreshTinyIoCContainer.Current.Resolve<IFileProvider>().OpenFile(FilePath);
        });

        public ICommand RecordCommand => new Command(async () =>
        {
            var video = await FreshTinyIoCContainer.Current.Resolve<IMediaProvider>().TakeVideo();
            if (video == null)
                return;
            FilePath = video.Path;
            RaisePropertyChanged(nameof(FilePath));
            RaisePropertyChanged(nameof(HasVideo));
        });

        public ICommand CloseCommand => new Command(async () => await CoreMethods.PopPageModel(true));
    }
}
