/*
 * Wraps the Media plugin to take photos, record video and pick gallery photos. Each capture method
 * first runs CheckPermissions, which checks and requests permissions through Xamarin.Essentials
 * and shows a toast on denial, and then calls CrossMedia.Current. The plugin task is folded into a
 * null result when it faults or is cancelled, through a continuation on the scheduler captured at
 * construction. An exception thrown elsewhere inside the try is shown as a toast and also ends in
 * null. The parameterless overloads only supply default options.
 */
using System;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using Plugin.Media;
using Torretec.Interfaces;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace Torretec.Common.Media
{
    public class MediaProvider : IMediaProvider
    {
        /// <summary>
        /// Passed as CompressionQuality to the plugin by TakeVideo; it is not used by the photo
        /// methods.
        /// </summary>
        public int VideoCompression { get; set; } = 60;
        public VideoQuality VideoQuality { get; set; } = VideoQuality.Medium;
        /// <summary>
        /// Captured once, when the instance is created, as whatever scheduler was current then;
        /// every fault-to-null continuation runs on it.
        /// </summary>
        private readonly TaskScheduler _scheduler = TaskScheduler.Current;

        /// <summary>
        /// Defaults to a medium photo size with compression quality 80 and otherwise behaves
        /// exactly like the options overload.
        /// </summary>
        public async Task<MediaFile> TakePhoto()
        {
            return await TakePhoto(new StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 80
            });
        }

        /// <summary>
        /// Returns true in every case, and callers ignore the result, so capture goes ahead even
        /// after a denial; a denial is reported only by toast. The gallery permission is requested
        /// only when includeGallery is true.
        /// </summary>
        private async Task<bool> CheckPermissions(bool includeGallery = false)
        {
            PermissionStatus photoStatus = PermissionStatus.Unknown;
            PermissionStatus cameraStatus = PermissionStatus.Unknown;
            PermissionStatus storageStatus = PermissionStatus.Unknown;
            if (includeGallery)
            {
                photoStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
                if (photoStatus != PermissionStatus.Granted)
                {
                    photoStatus = await Permissions.RequestAsync<Permissions.Photos>();
                }
            }
            
            cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();

            var readStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (readStatus != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (storageStatus != PermissionStatus.Granted)
            {
                storageStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }
            
            // A denial is judged on camera and storage-write status only; the storage-read result
            // is not part of this check.
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                UserDialogs.Instance.Toast($"Permissions Denied. Unable to take photos. {cameraStatus.ToString()}, {storageStatus.ToString()}");
            }
            if (includeGallery && photoStatus != PermissionStatus.Granted)
            {
                UserDialogs.Instance.Toast($"Permissions Denied. Unable to pick photos. {cameraStatus.ToString()}, {storageStatus.ToString()}");
            }
            return true;

        }

        public async Task<MediaFile> PickPhoto()
        {
            return await PickPhoto(new PickMediaOptions()
            {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 80,

            });
        }

        /// <summary>
        /// Records at most a requested 30 seconds, using the VideoCompression and VideoQuality
        /// properties set on this instance.
        /// </summary>
        public async Task<MediaFile> TakeVideo()
        {
            try
            {
                await CheckPermissions();
                var resultTask = CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    CompressionQuality = VideoCompression,
                    Quality = VideoQuality,
                    DesiredLength = TimeSpan.FromSeconds(30)
                });
                // The continuation reads t.Result only after ruling out a fault or a cancellation,
                // so the plugin's own exception never reaches the await. The catch below therefore
                // sees only failures from CheckPermissions or from starting the call.
                var result = await resultTask.ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        return null;
                    }

                    return t.Result;
                }, _scheduler);
                return result;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("Could not Take photo " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// A cancelled or failed capture and a thrown exception both come back as null, so null is
        /// the only failure signal callers get.
        /// </summary>
        public async Task<MediaFile> TakePhoto(StoreCameraMediaOptions options)
        {
            try
            {
                await CheckPermissions();
                var resultTask = CrossMedia.Current.TakePhotoAsync(options);
                var result = await resultTask.ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        return null;
                    }

                    return t.Result;
                }, _scheduler);
                return result;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("Could not Take photo " + ex.Message);
            }
            return null;
        }

        public async Task<MediaFile> PickPhoto(PickMediaOptions options)
        {
            try
            {
                // Passing true adds the photo-library permission to the camera and storage checks
                // done for capture.
                await CheckPermissions(true);
                var resultTask = CrossMedia.Current.PickPhotoAsync(options);
                var result = await resultTask.ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        return null;
                    }

                    return t.Result;
                }, _scheduler);
                return result;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("Could not Pick photo " + ex.Message);
            }
            return null;
        }
    }
}
