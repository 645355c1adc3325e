using Xamarin.Forms.Maps;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A map that can be shown as a small fixed thumbnail; its renderer (CustomMapRenderer) hides
    /// the map controls when IsMinimap is set.
    /// </summary>
    public class CustomMap : Map
    {
        public bool IsMinimap { get; }

        public CustomMap(bool isMinimap)
        {
            IsMinimap = isMinimap;
        }
    }
}
