/*
 * A Xamarin.Forms view for one prescription entry, with bindable properties for its compiled XAML:
 * the prescription, refill and autofill flags, the last label's margin and a click command. The
 * constructor that takes a PatientProfile derives IsAutofill and LastLabelMargin from that
 * profile. Both constructors then build one screen-reader description from the converter outputs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.RxWebApi;
using TorvaNia.Base.UIControls.PrescriptionItemConverter;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrescriptionItem : ContentView
    {
        public static readonly BindableProperty ClickCommandProperty =
            BindableProperty.Create(propertyName: "ClickCommand", returnType: typeof(Command), declaringType: typeof(PrescriptionItem), defaultValue: null);

        public PrescriptionItem()
        {
            InitializeComponent();
            // Prescription still holds the PrescriptionProperty default profile here, so the
            // accessibility text is built from that default.
            SetupAccessibility();
        }

        public PrescriptionItem(PatientProfile prescription)
        {
            InitializeComponent();
            // Prescription must be assigned first, because the next two lines and
            // SetupAccessibility all read it.
            Prescription = prescription;
            // Only the value 1 counts as autofill; any other value gives false.
            IsAutofill = Prescription.isAutofill == 1;
            // Thickness takes left, top, right and bottom, so both cases keep a left margin of 15,
            // and autofill drops the bottom margin from 11 to 0.
            LastLabelMargin = IsAutofill ? new Thickness(15, 0, 0, 0) : new Thickness(15, 0, 0, 11); // We put more spacing between components in Autofill. That leaves less room for the last text label, so its margin changes here
            SetupAccessibility();
        }

        /// <summary>
        /// Sets up the entire prescription item's accessibility and its labels'.
        /// </summary>
        private void SetupAccessibility()
        {
            string name = PrescriptionConverter.ConvertName(Prescription);
            string rxNum = PrescriptionConverter.ConvertRx(Prescription);
            string refills = PrescriptionConverter.ConvertRefills(Prescription);
            string expires = PrescriptionConverter.ConvertExpires(Prescription, true);

            // The localized format receives name, Rx number, refills and expiry as placeholders 0
            // to 3, in that order.
            string prescriptionStr = string.Format(i18n.AppText.Get("Accessibility_Prescription_Item_Format"), name, rxNum, refills, expires);

            SetValue(AutomationProperties.NameProperty, prescriptionStr);
            SetValue(AutomationProperties.HelpTextProperty, i18n.AppText.Get("Accessibility_Double_Tap"));
            // The item is exposed as one accessible element, so the name and help text set above
            // describe the whole entry.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
        }

        public BatchRefillCheckBox RefillCheckBox
        {
            get { return refillCheckBox; }
            set { refillCheckBox = value; }
        }

        public Command ClickCommand
        {
            get { return (Command)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        /// <summary>
        /// The default is one PatientProfile instance, created when the property is registered.
        /// </summary>
        public static BindableProperty PrescriptionProperty =
           BindableProperty.Create("Prescription", typeof(PatientProfile), typeof(PrescriptionItem), new PatientProfile(), BindingMode.TwoWay);

        public PatientProfile Prescription
        {
            get { return (PatientProfile)GetValue(PrescriptionProperty); }
            set { SetValue(PrescriptionProperty, value); }
        }

        public static BindableProperty IsRefillableProperty =
           BindableProperty.Create("IsRefillable", typeof(bool), typeof(PrescriptionItem), false, BindingMode.TwoWay);

        public bool IsRefillable
        {
            get { return (bool)GetValue(IsRefillableProperty); }
            set { SetValue(IsRefillableProperty, value); }
        }

        /// <summary>
        /// IsAutofill, LastLabelMargin and the accessibility text are computed only in the
        /// constructors, so setting Prescription later leaves them unchanged.
        /// </summary>
        public static BindableProperty IsAutofillProperty =
           BindableProperty.Create("IsAutofill", typeof(bool), typeof(PrescriptionItem), false, BindingMode.OneWay);

        public bool IsAutofill
        {
            get { return (bool)GetValue(IsAutofillProperty); }
            set { SetValue(IsAutofillProperty, value); }
        }

        public static BindableProperty LastLabelMarginProperty =
           BindableProperty.Create("LastLabelMargin", typeof(Thickness), typeof(PrescriptionItem), new Thickness(0, 0, 0, 0), BindingMode.OneWay);

        public Thickness LastLabelMargin
        {
            get { return (Thickness)GetValue(LastLabelMarginProperty); }
            set { SetValue(LastLabelMarginProperty, value); }
        }
    }
}
