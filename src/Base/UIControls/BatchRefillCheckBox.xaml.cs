/*
 * A toggleable checkbox view whose checked state lives in a bindable property, so it can sync with
 * a view model. A click flips that state and then raises the ValueChanged event.
 */
using System;
using TorvaNia.Base.UIControls.BatchRefillCheckBoxConverter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchRefillCheckBox : ContentView
    {
        /// <summary>
        /// Defaults to false. TwoWay binding pushes each click's new state back to the bound
        /// source.
        /// </summary>
        public static BindableProperty CheckedProperty =
            BindableProperty.Create(
                "Checked",
                typeof(Boolean),
                typeof(BatchRefillCheckBox),
                false, BindingMode.TwoWay);

        public delegate void ValueChangedEventHandler(object source, EventArgs args);

        public BatchRefillCheckBox()
        {
            InitializeComponent();
        }

        void OnClicked(object sender, System.EventArgs e)
        {
            Checked = !Checked;
            // Fired only after a click, so setting Checked from code or a binding raises no
            // ValueChanged.
            OnValueChanged();
        }

        public event ValueChangedEventHandler ValueChanged;

        protected virtual void OnValueChanged()
        {
            // With no subscribers the event is skipped.
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }
    }
}
