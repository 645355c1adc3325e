using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.UIControls
{
    public partial class PrescriptionItem : ContentView
    {
        /// <summary>
        /// IsRefillable binds two-way, so a change made inside the control is written back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty =
           BindableProperty.Create("ClickCommand", typeof(Command), typeof(SelectedStoreView), null, BindingMode.OneWay);

        public static BindableProperty PrescriptionProperty =
           BindableProperty.Create("Prescription", typeof(PatientProfile), typeof(PrescriptionItem), new PatientProfile(), BindingMode.TwoWay);

        public static BindableProperty IsRefillableProperty =
           BindableProperty.Create("IsRefillable", typeof(bool), typeof(PrescriptionItem), false, BindingMode.TwoWay);

        public static BindableProperty IsAutofillProperty =
           BindableProperty.Create("IsAutofill", typeof(bool), typeof(PrescriptionItem), false, BindingMode.OneWay);


        /// <summary>
        /// Defaults to zero on every side; the binding is one-way, so the control never writes this
        /// margin back.
        /// </summary>
        public static BindableProperty LastLabelMarginProperty =
           BindableProperty.Create("LastLabelMargin", typeof(Thickness), typeof(PrescriptionItem), new Thickness(0, 0, 0, 0), BindingMode.OneWay);


    }
}
