/*
 * Android implementation registered with the DependencyService; it always reports that no dialog
 * is showing and never displays a dialog.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorvaNia.ElsaTix.Droid.Services.SubstitutionDialogService))]
namespace TorvaNia.ElsaTix.Droid.Services
{
    public class SubstitutionDialogService : ISubstitutionDialogService
    {
        public bool IsShowingDialog()
        {
            return false;
        }

        /// <summary>
        /// Returns null whatever the index, so callers receive no DialogResult.
        /// </summary>
        public DialogResult? ShowSuccessDialogWithButton(int index)
        {
            return null;
        }
    }
}
