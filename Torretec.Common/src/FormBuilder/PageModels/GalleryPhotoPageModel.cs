/*
 * Lets the user of a form control take, pick or attach photos and files, preview one at a time and
 * remove it. Init copies the config's existing items into Photos, and the commands add or remove
 * entries. Every change goes through Show, which keeps the selection flags, Photo, SelectedPhoto
 * and HasPhoto in step. Save pops the page and hands Photos back to the previous page model;
 * Cancel pops without data.
 */
namespace Torretec.Common.FormBuilder.PageModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    using FreshMvvm;
    using FreshTinyIoC;

    using Plugin.FilePicker;
    using Plugin.Geolocator.Abstractions;

    using Torretec.Common.FormBuilder.Models;
    using Torretec.Common.Models;
    using Torretec.Interfaces;

    using Xamarin.Forms;

    /// <summary>
    /// Page to take, pick, preview and remove the photos (and files) of a form control. It opens
    /// with a GalleryPhotoPageModelConfig; Save returns the list to the page below through
    /// ReverseInit, Cancel returns nothing.
    /// </summary>
    public class GalleryPhotoPageModel : FreshBasePageModel
    {
        GalleryPhotoPageModelConfig _config;

        /// <summary>
        /// Each entry pairs an item with a geolocator Position; items added on this page get a
        /// default, empty Position.
        /// </summary>
        public ObservableCollection<Tuple<PhotoPageModelItem, Position>> Photos { get; set; } = new ObservableCollection<Tuple<PhotoPageModelItem, Position>>();

        public Tuple<PhotoPageModelItem, Position> SelectedPhoto { get; set; }

        public PhotoPageModelItem Photo { get; set; }

        public bool HasPhoto => Photos.Count > 0;

        public bool AllowFromGallery { get; set; } = true;

        public bool AllowFiles { get; set; }

        public bool LoadingImage { get; set; }

        public bool LoadingPhoto { get; set; }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Init data that is not a config falls back to default settings with no starting
            // items.
            _config = initData as GalleryPhotoPageModelConfig ?? new GalleryPhotoPageModelConfig();
            AllowFromGallery = _config.AllowFromGallery;
            AllowFiles = _config.AllowPickFiles;
            if (_config.Data != null)
                foreach (var item in _config.Data)
                    Photos.Add(item);
            Show(Photos.FirstOrDefault()?.Item1);
        }

        void Show(PhotoPageModelItem item)
        {
            // Marks exactly the given item as selected. A null item, as after the last removal,
            // clears every flag and leaves Photo and SelectedPhoto null.
            foreach (var photo in Photos)
                photo.Item1.IsSelected = photo.Item1 == item;
            Photo = item;
            SelectedPhoto = Photos.FirstOrDefault(o => o.Item1 == item);
            RaisePropertyChanged(nameof(Photo));
            RaisePropertyChanged(nameof(SelectedPhoto));
            // HasPhoto is computed from Photos.Count and raises no change itself, so it is raised
            // here after every add and remove.
            RaisePropertyChanged(nameof(HasPhoto));
        }

        void Add(PhotoPageModelItem item)
        {
            Photos.Add(new Tuple<PhotoPageModelItem, Position>(item, new Position()));
            Show(item);
        }

        public ICommand TakePhotoCommand => new Command(async () =>
        {
            // The flag is raised before and after the awaited capture so the view can show a busy
            // state; when no file comes back, nothing is added.
            LoadingPhoto = true;
            RaisePropertyChanged(nameof(LoadingPhoto));
            var file = await FreshTinyIoCContainer.Current.Resolve<IMediaProvider>().TakePhoto();
            if (file != null)
                Add(new PhotoPageModelItem { Path = file.Path, Datestamp = DateTime.Now });
            LoadingPhoto = false;
            RaisePropertyChanged(nameof(LoadingPhoto));
        });

        public ICommand PickPhotoCommand => new Command(async () =>
        {
            LoadingImage = true;
            RaisePropertyChanged(nameof(LoadingImage));
            var file = await FreshTinyIoCContainer.Current.Resolve<IMediaProvider>().PickPhoto();
            if (file != null)
                Add(new PhotoPageModelItem { Path = file.Path, PhotoPicked = true, Datestamp = DateTime.Now });
            LoadingImage = false;
            RaisePropertyChanged(nameof(LoadingImage));
        });

        public ICommand PickFileCommand => new Command(async () =>
        {
            var file = await CrossFilePicker.Current.PickFile();
            if (file == null)
                return;
            // The picked file's bytes are copied into the app folder under a GUID-prefixed name,
            // so report.pdf becomes {guid}_report.pdf and two picks of the same name don't
            // overwrite each other.
            var path = await FreshTinyIoCContainer.Current.Resolve<IFileProvider>().SaveFileToAppFolder(File.ReadAllBytes(file.FilePath), $"{Guid.NewGuid()}_{file.FileName}");
            Add(new PhotoPageModelItem { Path = path, IsPhoto = false, DisplayName = file.FileName, Datestamp = DateTime.Now });
        });

        public ICommand PreviewImageCommand => new Command(item => Show(item as PhotoPageModelItem));

        public ICommand RemovePhotoCommand => new Command(() =>
        {
            if (SelectedPhoto == null)
                return;
            // Removes the selected entry, then selects the first remaining one, or none.
            Photos.Remove(SelectedPhoto);
            Show(Photos.FirstOrDefault()?.Item1);
        });

        public ICommand SavePhotoCommand => new Command(async () =>
        {
            // FreshMvvm passes Photos to the previous page model's ReverseInit; true pops a modal
            // page.
            await CoreMethods.PopPageModel(Photos, true);
        });

        public ICommand CancelCommand => new Command(async () =>
        {
            await CoreMethods.PopPageModel(true);
        });
    }
}
