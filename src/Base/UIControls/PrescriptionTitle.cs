/*
 * A white label on a view whose background is set through ViewBackgroundColor. The Text property
 * also becomes the view's accessibility name, so a screen reader treats the heading as a single
 * element.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// The coloured heading over one group of the prescriptions tab.
    /// </summary>
    public class PrescriptionTitle : ContentView
    {
        readonly Label title;

        public PrescriptionTitle()
        {
            // The "HeaderStyle" resource must be in the application resources when the heading is
            // constructed.
            title = new Label
            {
                Style = (Style)Application.Current.Resources["HeaderStyle"],
                TextColor = Color.White,
                Margin = new Thickness(15, 10)
            };
            Content = title;
            AutomationProperties.SetIsInAccessibleTree(this, true);
        }

        public string Text
        {
            get { return title.Text; }
            set
            {
                title.Text = value;
                // Setting the name here keeps what is read aloud in step with the visible text.
                AutomationProperties.SetName(this, value);
            }
        }

        public Color ViewBackgroundColor
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }
    }
}
