/*
 * Declares a single read-write ImageSource string property.
 */
namespace TorvaNia.Base.UIControls
{
    public interface ISliceProvider
    {
        string ImageSource { get; set; }
    }
}
