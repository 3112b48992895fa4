// Stand-in for the Android head project's part: the app's DependencyService implementations
// (ILocalize, IPhotoPickerService) that a platform project would register before `new App()`,
// and the push service's registration token it keeps in AppConfig.device_id.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using dentatsukun;
using dentatsukun.Dependency;
using dentatsukun.Interfaces;

namespace Phone
{
    /// <summary>The phone's language setting (ILocalize).</summary>
    sealed class Localize : ILocalize
    {
        /// <summary>The machine's culture: PHONE_CULTURE, else the process's culture at start.</summary>
        public static CultureInfo MachineCulture;

        public CultureInfo GetCurrentCultureInfo() => MachineCulture;

        /// <summary>
        /// Makes the culture the main thread's from then on (set in a work item of its own, as a
        /// culture set inside the app's async handlers ends with them) and the default of new threads.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            });
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }

    /// <summary>The gallery (IPhotoPickerService): the screen asks for an image file's path.</summary>
    sealed class PhotoPicker : IPhotoPickerService
    {
        public static StandInPhone Phone;

        public async Task<Stream> GetImageStreamAsync()
        {
            var path = await Phone.AskForPhoto();
            if (string.IsNullOrWhiteSpace(path)) return null;
            return File.OpenRead(path.Trim());
        }
    }

    /// <summary>The push service's registration: this install's token, kept as AppConfig.device_id.</summary>
    static class PushRegistration
    {
        public static void Register()
        {
            var config = AppConfig.getInstance();
            if (!string.IsNullOrEmpty(config.device_id)) return;
            config.device_id = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            config.Save();
        }
    }
}
