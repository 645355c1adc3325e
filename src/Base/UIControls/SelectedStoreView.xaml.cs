/*
 * Shows either a store-picking button or a grid for the chosen store, and exposes a bindable click
 * command, a store and a flag that hides the button. Which of the two shows is decided once, in
 * the constructor, from keys in the app-wide Properties dictionary. After that, only setting
 * HideSelectStore to true changes visibility, by hiding the button.
 */
using System.Runtime.CompilerServices;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls {
    public partial class SelectedStoreView : Xamarin.Forms.ContentView {
        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create("ClickCommand", typeof(Command), typeof(SelectedStoreView), null, BindingMode.OneWay);
        /// <summary>
        /// The default CompanyStore is one instance, shared by every view that never sets Store.
        /// </summary>
        public static readonly BindableProperty StoreProperty = BindableProperty.Create("Store", typeof(CompanyStore), typeof(SelectedStoreView), new CompanyStore(), BindingMode.OneWay);
        public static readonly BindableProperty HideSelectStoreProperty = BindableProperty.Create("HideSelectStore", typeof(bool), typeof(SelectedStoreView), false, BindingMode.OneWay);

        public Command ClickCommand {
            get { return (Command)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public CompanyStore Store {
            get { return (CompanyStore)GetValue(StoreProperty); }
            set { SetValue(StoreProperty, value); }
        }

        public bool HideSelectStore {
            get { return (bool)GetValue(HideSelectStoreProperty); }
            set { SetValue(HideSelectStoreProperty, value); }
        }

        public SelectedStoreView() {
            InitializeComponent();
            // Must follow InitializeComponent, because it uses the named elements that call
            // creates.
            SetupVisibility();
        }

        private void SetupVisibility() {
            // Either key is enough, and their values are not read; for example, with only
            // "selectStore" present, the grid shows and the button hides.
            bool hasStore = Application.Current.Properties.ContainsKey("currentSelectedStore") || Application.Current.Properties.ContainsKey("selectStore");
            SelectStoreButton.IsVisible = true;
            SelectedStoreGrid.IsVisible = false;
            if (hasStore) {
                SelectStoreButton.IsVisible = false;
                SelectedStoreGrid.IsVisible = true;
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            base.OnPropertyChanged(propertyName);
            // Setting the flag back to false never shows the button again.
            if (propertyName != null && propertyName == "HideSelectStore" && HideSelectStore) {
                SelectStoreButton.IsVisible = false;
            }
        }
    }
}
