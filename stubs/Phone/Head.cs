// Stand-in for the Android head project's part: the app's DependencyService implementations
// (ILocalize, IPhotoPickerService) that a platform project would register before `new App()`.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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

        /// <summary>Sets the culture of the calling (main) thread and the default of new threads.</summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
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
}
