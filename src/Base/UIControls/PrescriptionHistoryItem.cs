/*
 * A read-only history row built once from a PatientProfile. Its values are worked out in the
 * constructor and set as plain text, so later changes to the profile are not shown. Its accessible
 * name joins the three values, so a screen reader reads the row as one item.
 */
using TorvaNia.Base.i18n;
using TorvaNia.Base.UIControls.PrescriptionItemConverter;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// One row of the prescription history tab: the drug, its Rx number and when it was last
    /// sold.
    /// </summary>
    public class PrescriptionHistoryItem : ContentView
    {
        public PrescriptionHistoryItem(PatientProfile item)
        {
            string name = PrescriptionConverter.ConvertName(item);
            string rx = PrescriptionConverter.ConvertRx(item);
            // No date shows when lastSold is null or DateTime.MinValue; otherwise the current
            // culture's short date pattern is used.
            string sold = item.lastSold.HasValue && item.lastSold != System.DateTime.MinValue ? item.lastSold.Value.ToString("d") : string.Empty;

            BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"];
            Padding = new Thickness(15, 10);
            Content = new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    new Label { Text = name, Style = (Style)Application.Current.Resources["PrescriptionDrugNameStyle"], LineBreakMode = LineBreakMode.TailTruncation },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label { Text = $"{AppResources.Get("PrescriptionItem_RxLabel")} {rx}", Style = (Style)Application.Current.Resources["PrescriptionLabelStyle"], HorizontalOptions = LayoutOptions.StartAndExpand },
                            new Label { Text = sold, Style = (Style)Application.Current.Resources["BaseLabel"], HorizontalOptions = LayoutOptions.End }
                        }
                    }
                }
            };
            AutomationProperties.SetIsInAccessibleTree(this, true);
            AutomationProperties.SetName(this, $"{name}, {rx}, {sold}");
        }
    }
}
