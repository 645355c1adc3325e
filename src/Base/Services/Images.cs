/*
 * Shared image sources for the brand logos, a divider shadow and the transfer-submitted picture.
 * Each is created once, when the class is first used, and every page reuses it.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// The app's image files (Android drawables).
    /// </summary>
    public static class Images
    {
        public static ImageSource BrandLogoWhite = ImageSource.FromFile("brand_logo_white.png");
        public static ImageSource BrandLogoColor = ImageSource.FromFile("brand_logo_color.png");
        public static ImageSource ShadowDivider = ImageSource.FromFile("shadow_divider.png");
        public static ImageSource TransferSubmitted = ImageSource.FromFile("transfer_submitted.png");
    }
}
