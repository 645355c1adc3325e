/*
 * List cell whose content is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientListCell : ViewCell
    {
        public PatientListCell ()
        {
            // Builds the XAML-defined content.
            InitializeComponent ();
        }
    }
}
