/*
 * Builds one side-menu row, 50 high: a 40-wide column for the process glyph and a star column for
 * its title. The row creates its own ProcessMenuItemViewModel and binds both labels and its own
 * visibility to it. The background is not bound. A PropertyChanged handler swaps it between the
 * FormBackgroundColor resource and white whenever IsActive changes.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.ViewModels;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A side-menu entry: the process's glyph and text, highlighted while the process runs.
    /// Its BindingContext is a ProcessMenuItemViewModel.
    /// </summary>
    public class ProcessMenuItem : ContentView
    {
        

        public ProcessMenuItem(AppProcess process)
        {
            var model = new ProcessMenuItemViewModel(process);
            // The BindingContext is set before the SetBinding calls below, so every binding
            // resolves against this model.
            BindingContext = model;

            var icon = new Label
            {
                Style = (Style)Application.Current.Resources["MainColorIconStyle"],
                VerticalOptions = LayoutOptions.Center,
            };
            icon.SetBinding(Label.TextProperty, nameof(ProcessMenuItemViewModel.FontImageSource));

            var title = new Label
            {
                Style = (Style)Application.Current.Resources["BaseLabel"],
                VerticalOptions = LayoutOptions.Center,
            };
            title.SetBinding(Label.TextProperty, nameof(ProcessMenuItemViewModel.Title));

            var grid = new Grid
            {
                Padding = new Thickness(20, 0),
                HeightRequest = 50,
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
            };
            grid.Children.Add(icon, 0, 0);
            grid.Children.Add(title, 1, 0);

            // Only changes to IsActive repaint the row. The row starts out white, which matches
            // IsActive starting as false.
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ProcessMenuItemViewModel.IsActive))
                    grid.BackgroundColor = model.IsActive ? (Color)Application.Current.Resources["FormBackgroundColor"] : Color.White;
            };
            // The binding is on the whole view, so a hidden entry such as Logout without a
            // logged-in user takes up no space.
            this.SetBinding(IsVisibleProperty, nameof(ProcessMenuItemViewModel.IsVisible));

            Content = grid;
        }
    }
}
