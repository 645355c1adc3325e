/*
 * A list row whose label and switch bind by property name to the cell's binding context, so the
 * list's item type must expose RxNumber and IsAutofill.
 */
using TorvaNia.Base.i18n;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A list row over one RxNumberInfo: the Rx number and a switch for asking autofill on it.
    /// </summary>
    public class AutofillRxCell : ViewCell
    {
        public AutofillRxCell()
        {
            var rxNumber = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["BaseLabel"]
            };
            rxNumber.SetBinding(Label.TextProperty, "RxNumber");

            var autofill = new Switch
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            // Two-way, so flipping the switch writes IsAutofill back to the item.
            autofill.SetBinding(Switch.IsToggledProperty, "IsAutofill", BindingMode.TwoWay);
            // Screen readers hear the localized autofill label followed by the Rx number.
            autofill.SetBinding(AutomationProperties.NameProperty, "RxNumber", stringFormat: AppResources.Get("Label_Autofill") + " {0}");

            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(25, 0),
                Children = { rxNumber, autofill }
            };
        }
    }
}
