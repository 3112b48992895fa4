// Stand-in for the Xamarin.CommunityToolkit package (not served by NuGet here): the app calls only
// XCT.Init(), which has nothing to set up here, and imports two namespaces it uses nothing from.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    // Declares the namespace that the app imports.
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    // Declares the namespace that the app imports.
    internal static class NamespaceMarker
    {
    }
}
