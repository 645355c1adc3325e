using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A Picker that a platform renderer may draw with a border; Forms draws it as a plain
    /// Picker.
    /// </summary>
    public class BorderedPicker : Picker
    {
    }
}
