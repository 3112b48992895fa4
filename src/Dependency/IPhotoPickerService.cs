using System.IO;
using System.Threading.Tasks;

namespace dentatsukun.Dependency
{
    /// <summary>
    /// The phone's photo gallery, implemented by each platform's head and reached through
    /// DependencyService. Answers null when the user cancels.
    /// </summary>
    public interface IPhotoPickerService
    {
        Task<Stream> GetImageStreamAsync();
    }
}
