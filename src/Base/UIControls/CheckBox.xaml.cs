/*
 * A check box view for Xamarin.Forms that keeps its checked state and font size in bindable
 * properties. OnClicked flips Checked, then raises ValueChanged with empty event args.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBox : ContentView
    {
        public delegate void ValueChangedEventHandler(object source, EventArgs args);

        /// <summary>
        /// Checked defaults to false and binds OneWay by default, so a toggle is not written back
        /// to a bound source unless that binding asks for TwoWay.
        /// </summary>
        public static BindableProperty CheckedProperty = BindableProperty.Create(
            propertyName: "Checked",
            returnType: typeof(bool),
            declaringType: typeof(CheckBox),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// FontSize is stored as an int and starts at 45.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            propertyName: "FontSize",
            returnType: typeof(int),
            declaringType: typeof(CheckBox),
            defaultValue: 45);

        public CheckBox()
        {
            InitializeComponent();
        }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        void OnClicked(object sender, EventArgs e)
        {
            // The state is flipped before the event is raised, so handlers read the new value.
            Checked = !Checked;
            OnValueChanged();
        }

        public event ValueChangedEventHandler ValueChanged;

        protected virtual void OnValueChanged()
        {
            // With no subscribers the event is null, and raising is skipped.
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}
