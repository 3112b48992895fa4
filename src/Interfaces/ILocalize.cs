using System.Globalization;

namespace dentatsukun.Interfaces
{
    /// <summary>
    /// The phone's culture, implemented by each platform's head and reached through DependencyService.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
