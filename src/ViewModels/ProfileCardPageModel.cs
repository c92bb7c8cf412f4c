/*
 * Manages the user's card image: the card URL arrives as navigation data, and a menu offers to
 * upload a new image, download and share the image file, or share a link to it. An upload picks a
 * photo and sends it as Base64 to the user service. It then fetches the person again to get the
 * new card URL, clears the cached images and deletes the downloaded file. A download fetches the
 * image into one fixed cache file and reuses that file until the next upload. While CardUrl is
 * null or empty, the menu offers only the upload option, and sharing and downloading do nothing.
 */
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ralnelia.Services.Logging;
using ralnelia.Services.User;
using ralnelia.ViewModels.Base;
using ralnelia.Views.PopupMenu;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ralnelia.ViewModels
{
    public class ProfileCardPageModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private readonly ILogService _logService;
        private readonly IUserService _userService;
        /// <summary>
        /// Backing field for CardUrl. It is set from navigation data and after an upload. When
        /// sharing or downloading, it is read with every "thumbnail" substring removed.
        /// </summary>
        private string _cardUrl;

        public ProfileCardPageModel()
        {
            _logService = ViewModelLocator.Resolve<ILogService>();
            _userService = ViewModelLocator.Resolve<IUserService>();
        }

        #region -- Public properties --
        /// <summary>
        /// The card downloaded for sharing, kept under one fixed name in the cache directory.
        /// </summary>
        public static string CardFile => Path.Combine(FileSystem.CacheDirectory, "ralneliaCard.png");

        public string CardUrl
        {
            get => _cardUrl;
            set
            {
                _cardUrl = value;
                OnPropertyChanged(nameof(CardUrl));
            }
        }
        #endregion

        /// <summary>
        /// Navigation data that is not a string, including null, leaves CardUrl null, so the menu
        /// offers only the upload option. All the work is synchronous, so the returned task is
        /// already complete.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                _logService.LogDebug("ProfileCardPageModel-InitializeAsync", "", "PROFILECARDPAGEMODEL");
                IsBusy = true;
                CardUrl = navigationData as string;
            }
            catch (Exception ex)
            {
                _logService.LogError(exception: ex, loggerParameters: "ProfileCardPageModel-InitializeAsync");
            }
            finally
            {
                IsBusy = false;
            }

            return Task.FromResult(result: true);
        }

        #region -- Public Icommand --

        /// <summary>
        /// Every read of a command property here builds a new AsyncCommand. This one opens the card
        /// menu (MenuOptionAsync), and the upload runs only when "Upload Image" is chosen there.
        /// </summary>
        public System.Windows.Input.ICommand UploadCardImageCommand
            => new AsyncCommand(execute: MenuOptionAsync);

        public System.Windows.Input.ICommand ShareCardImageLinkCommand
        => new AsyncCommand(execute: ShareCardImageLinkAsync);

        /// <summary>
        /// Shares a link rather than a file. Replace removes only the word, so
        /// "img/thumbnail/c.png" becomes "img//c.png".
        /// </summary>
        private async Task ShareCardImageLinkAsync()
        {
            if (!string.IsNullOrEmpty(value: CardUrl))
            {
                await Share.RequestAsync(request: new ShareTextRequest
                {
                    Text = "ralneLia Card",
                    Uri = CardUrl.Replace(oldValue: "thumbnail", newValue: "")
                }) ;

            }
        }

        /// <summary>
        /// Returns without a message when permission is not granted or the picker is cancelled, and
        /// shows an alert only when picking is unsupported. After the image is read, any failure
        /// hides the loader and is logged, but the user sees no alert.
        /// </summary>
        private async Task UploadCardImageAsync()
        {
            try
            {
                bool isPermissionGranted = await CheckAndRequestPermissionAsync();

                if (isPermissionGranted)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DialogService.ShowAlertAsync(message: "Image type not supported", title: "Image not uploaded", "OK");
                        return;
                    }
                    using var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize = 90,
                        CompressionQuality = 92
                    });

                    if (file == null)
                        return;

                    // The returned stream is copied into memory and disposed with the file.
                    using var stream = file.GetStreamWithImageRotatedForExternalStorage();
                    byte[] bArray;
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(destination: memoryStream);
                        bArray = memoryStream.ToArray();
                    }

                    // The image goes to the service as Base64 with the extension fixed to "png".
                    // The format of the picked photo is not checked.
                    string imageSoure = Convert.ToBase64String(inArray: bArray);

                    // IsBusy is raised only now, after the image is read, so the permission and
                    // picker prompts run while the page is not busy.
                    IsBusy = true;
                    // The old URL is removed from every FFImageLoading cache before the upload.
                    // Otherwise the view could keep showing the previous image from cache.
                    await CachedImage.InvalidateCache(CardUrl, FFImageLoading.Cache.CacheType.All, true);
                    await PopupNavigation.Instance.PushAsync(page: new MainLoader());
                    await _userService.PersonCardImageUploadAsync(image: imageSoure, extension: "png");
                    var response = await _userService.GetPersonAsync();
                    CardUrl = response.CardImageUrl;
                    // The downloaded card is the old one: the next download fetches the new one.
                    File.Delete(CardFile);
                    // The URL with "thumbnail" stripped is also removed from cache, because that
                    // is the URL the download path loads. The ?. passes null instead of throwing
                    // when the refreshed person has no card URL.
                    await CachedImage.InvalidateCache(CardUrl?.Replace("thumbnail", ""), FFImageLoading.Cache.CacheType.All, true);
                    await HideLoaderAsync();
                    await PopupNavigation.Instance.PushAsync(page: new CheckPopup());

                }

            }
            catch (Exception ex)
            {
                await HideLoaderAsync();
                _logService.LogError(exception: ex, loggerParameters: "ProfileCardPageModel-UploadProfileAsync");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// DownloadStartCommand and FinishDownloadCommand work as a pair: start pushes the loader
        /// popup and finish calls HideLoaderAsync. Each start therefore needs a matching finish.
        /// </summary>
        public System.Windows.Input.ICommand DownloadStartCommand
          => new AsyncCommand(execute: DownloadStartAsync);

        private async Task DownloadStartAsync()
        {
            await PopupNavigation.Instance.PushAsync(page: new MainLoader());
        }

        public System.Windows.Input.ICommand FinishDownloadCommand
          => new AsyncCommand(execute: FinishDownloadAsync);

        private async Task FinishDownloadAsync()
        {
            await HideLoaderAsync();
        }
        #endregion

        #region --IHandleViewAppearing Interface implementation --

        /// <summary>
        /// Both view hooks return a completed task and refresh nothing when the page appears or
        /// leaves.
        /// </summary>
        public Task OnViewAppearingAsync(VisualElement view)
        {
            return Task.FromResult(result: true);
        }

        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(result: true);
        }
        #endregion

        #region -- Public helper methods --
        /// <summary>
        /// Requests access only when it is not already granted: Photos on iOS, StorageRead on
        /// Android. On any other platform the status stays Unknown and the result is false. Only
        /// Granted returns true. A denial on iOS shows an alert offering the Settings app and still
        /// returns false. A denial on Android returns false with no message.
        /// </summary>
        public async Task<bool> CheckAndRequestPermissionAsync()
        {
            var status = PermissionStatus.Unknown;
            if (Device.RuntimePlatform == Device.iOS)
            {
                status = await Permissions.CheckStatusAsync<Permissions.Photos>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Photos>();
                }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

            }

            if (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.iOS)
            {
                var title = "Photos Permission";
                var question =
                    "Access to photos is required. Please go into Settings and turn on photo for the app.";
                var positive = "Settings";
                var negative = "Maybe Later";
                // With no application or main page the task is null, so the method returns false
                // without asking.
                var task = Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                if (task == null)
                    return false;
                var result = await task;
                if (result)
                {
                    AppInfo.ShowSettingsUI();
                }

                return false;
            }

            else if (status == PermissionStatus.Granted)
            {
                return true;
            }

            return false;
        }

        public System.Windows.Input.ICommand DownloadCardImageCommand
      => new AsyncCommand(execute: DownloadCardImagAsync);

        /// <summary>
        /// Does nothing while CardUrl is empty. Otherwise it downloads the full image through
        /// FFImageLoading as PNG, writes it to CardFile and hands that file to the share sheet. The
        /// file must be written before ShareFile points at it. Errors hide the loader, are logged
        /// and are shown to the user with the exception message.
        /// </summary>
        private async Task DownloadCardImagAsync()
        {
            if (!String.IsNullOrEmpty(value: CardUrl))
            {
                try
                {
                    string filename = CardFile;
                    // If the file already exists it is shared as it is, without downloading again.
                    // A new upload deletes it.
                    if (File.Exists(path: filename))
                    {
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = "ralnelia Card",
                            File = new ShareFile(filename)
                        });
                        return;
                    }
                    await PopupNavigation.Instance.PushAsync(page: new MainLoader());
                    var imgUrl = CardUrl.Replace(oldValue: "thumbnail", newValue: "");
                    using Stream sImg = await FFImageLoading.ImageService.Instance.LoadUrl(url: imgUrl).AsPNGStreamAsync();
                    byte[] bArray;
                    using (var memoryStream = new MemoryStream())
                    {
                        sImg.CopyTo(destination: memoryStream);
                        bArray = memoryStream.ToArray();
                    }
                    await File.WriteAllBytesAsync(path: filename, bytes: bArray);

                    await HideLoaderAsync();
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "ralnelia Card",
                        File = new ShareFile(filename)
                    });


                }
                catch (Exception ex)
                {
                    await HideLoaderAsync();
                    _logService.LogError(exception: ex, loggerParameters: "ProfileCardPageModel-DownloadCardImagAsync");
                    await DialogService.ShowAlertAsync(ex.Message, "ralneLia Card", "OK");
                }

            }
        }

        /// <summary>
        /// The menu has only "Upload Image" while CardUrl is empty, and all three options
        /// otherwise. The switch matches the same literal strings, so a label must be changed in
        /// both places. A dismissed menu (null) or an unmatched label does nothing.
        /// </summary>
        private async Task MenuOptionAsync()
        {

            List<string> lstActions = new List<string> { "Upload Image" };
            if (!string.IsNullOrEmpty(value: CardUrl))
            {
                lstActions = new List<string> { "Upload Image", "Download ralneLia Card", "Share ralneLia Card" };
            }
            string result = await DialogService.SelectActionAsync(title: "ralneLia CARD",
                message: "", options: lstActions);
            if (result != null)
            {
                switch (result)
                {
                    case "Upload Image":
                        await UploadCardImageAsync();
                        break;
                    case "Download ralneLia Card":
                        await DownloadCardImagAsync();
                        break;
                    case "Share ralneLia Card":
                        await ShareCardImageLinkAsync();
                        break;
                }
            }
        }

        #endregion
    }

}
