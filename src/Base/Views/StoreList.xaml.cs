/*
 * Shows the stores in Data.currentStoreList on a tabbed page, as either a list or a map, and lets
 * the user narrow them with checkbox filters. On each refresh, SetupProcess picks the title and
 * layout for the current process and may pre-check the pharmacy filter. The filter panel, list
 * view and map view are then built and handed the active filter names. Checkbox changes are
 * written into FiltersChecked, which matches Filters by index, and UpdateStoreFilters pushes the
 * checked names, lowercased, to both the list and map controls. The show/hide button slides the
 * filter panel, divider and both views together with animated translations.
 */
using Xamarin.Forms;
using TorvaNia.Base.Models;
using TorvaNia.Base.i18n;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.Services;
using TorvaNia.Base.Controllers;
using System.Threading.Tasks;
using System.Linq;

namespace TorvaNia.Base.Views
{
	public partial class StoreList : BasePageTabbed {		
		StoreLocatorModel Data;
		StoreListView StoreListViewCtrl;
		StoreMapView StoreMapViewCtrl;
		StoreLocatorFilter[] Filters;
		string title;
		/// <summary>
		/// Height of the expanded filter panel as computed by LoadFilterHeight; it stays 0 when
		/// there are no filters.
		/// </summary>
		int FilterHeight;

		bool showFilters;
		bool checkPharmacyFilter;
		/// <summary>
		/// Parallel to Filters: slot i holds the checked state of Filters[i]. Both arrays are sized
		/// together in the constructor, so GetFilters can pair them by index.
		/// </summary>
		bool[] FiltersChecked;
		/// <summary>
		/// Tracks whether the filter grid is expanded; OnFilterClicked flips it before the
		/// animation runs.
		/// </summary>
		bool areFiltersVisible;

		/// <summary>
		/// A non-null value means the view was already built, so later refreshes skip building it
		/// again.
		/// </summary>
		StackLayout GeneratedStoreListView;
		Grid GeneratedCheckboxView;

		StoreLocatorPages PageID = StoreLocatorPages.StoreList;

		/// <summary>
		/// Static, so its resource strings are resolved once when the class is first used and
		/// shared by every instance.
		/// </summary>
		static TabbedButtonsModel TabbedButtonsInfo = new TabbedButtonsModel() {
			Button1Text = AppResources.Get("StoreTab_ListLabel"),
			Button1FontLogo = "C", // List Button
			Button2Text = AppResources.Get("StoreTab_MapLabel"),
			Button2FontLogo = "B" // Map pin
		};

		/// <summary>
		/// Duration in milliseconds for every TranslateTo slide of the panel, divider and views.
		/// </summary>
		uint animateDuration = 150;

		public StoreList(StoreLocatorModel data) : base(TabbedButtonsInfo)
		{
			Data = data;
			InitializeComponent();

			// Load filters
			Filters = StoreLocatorController.GetFilters();
			// Allocated here so SetupProcess can pre-check entries before any checkbox exists; all
			// entries start unchecked.
			FiltersChecked = new bool[Filters.Length];
		}

		#region Override Base Methods ////////////////////////////////////////////////////////////////

		protected override void OnPageRefreshed() 
		{
			base.OnPageRefreshed();

			// Must run first, because it sets title and checkPharmacyFilter and pre-checks
			// filters, which the loaders below read.
			SetupProcess();

			TitleBar.TitleBarText = title;
			LoadFilterHeight();
			LoadCheckboxesView();
			LoadStoreListView();
			LoadStoreMapView();
			// Only safe after both loaders, since LoadStoreListView and LoadStoreMapView create
			// the two controls this call updates.
			UpdateStoreFilters();

			// Setup button click events
			TabButtons.Button1Clicked += delegate(object source, System.EventArgs args) {
				StoreListView.IsVisible = true;
				StoreMapView.IsVisible = false;
			};
			TabButtons.Button2Clicked += delegate(object source, System.EventArgs args) {
				StoreListView.IsVisible = false;
				StoreMapView.IsVisible = true;
			};

			MainContentWrapper.InputTransparent = true;
		}

		#endregion

		#region Setup Methods /////////////////////////////////////////////////////

		private void SetupProcess()
		{
			// Reset on every call so flags from a previous process don't carry over.
			showFilters = false;
			checkPharmacyFilter = false;

			switch (Data.Process) 
			{
				case MainProcesses.Refill:
					title = "Refill Rx";
					checkPharmacyFilter = true;
					break;
				case MainProcesses.Transfer:
					title = "Transfer Rx";
					checkPharmacyFilter = true;
					break;
				case MainProcesses.Patient:
					title = AppResources.Get("CreateAccount_Title"); // Set Pharmacy
					checkPharmacyFilter = true;
					break;
				default: // All other standard flows
					title = "Store List";
					// Only the default flow shows the filter panel, and only when at least one
					// filter exists.
					showFilters = Filters.Length > 0;
					break;
			}

			// Determine layout bounds
			if(showFilters)
			{
				areFiltersVisible = false;

				// The collapsed panel is an 80-unit band with the divider overlapping its bottom.
				// The views start at 80, so with Screen.Height 600 they get 600 * 0.8 - 80 = 400.
				AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, 0, Screen.Width, 80));
				AbsoluteLayout.SetLayoutBounds(Divider, new Rectangle(0, 78, Screen.Width, 3));
				AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 80, Screen.Width, Screen.Height * 0.8 - 80));
				AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 80, Screen.Width, Screen.Height * 0.8 - 80));
			}
			else 
			{
				// With no panel, the views start just below the top at 5, and their height is 0.8
				// of the screen minus 15.
				CheckboxesView.IsVisible = false;
				AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, 0, 0, 0));
				AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 5, Screen.Width, Screen.Height * 0.8 - 15));
				AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 5, Screen.Width, Screen.Height * 0.8 - 15));
			}

			// Only the first filter whose name matches "pharmacy" in any case is checked; if none
			// matches, nothing changes. Earlier checks are kept.
			if(checkPharmacyFilter)
			{
				// Check Pharmacy filter
				for(int i = 0; i < Filters.Length; i++)
				{
					if(Filters[i].Name.ToLower() == "pharmacy")
					{
						FiltersChecked[i] = true;
						break;
					}
				}
			}
		}

		#endregion

		#region Filter Checkboxes Layout ////////////////////////////////////////////////////////

		public void LoadFilterHeight()
		{
			// Setup height
			int filterCnt = Filters.Length;

			if(filterCnt == 0) return;

			// Narrower screens get taller rows per filter. A 320-wide screen with 3 filters gives
			// 60 + 80 * 3 = 300.
			if(Screen.Width < 300) 
				FilterHeight = 60 + 100 * filterCnt;
			else if(Screen.Width < 350) 
				FilterHeight = 60 + 80 * filterCnt;
			else 
				FilterHeight = 60 + 60 * filterCnt;

			// Set a maximum, rows will wrap
			if(FilterHeight > Screen.Height * .8)
				FilterHeight = SafeConvert.ToInt(Screen.Height * .75);
		}

		public void LoadCheckboxesView() 
		{
			if(Filters.Length > 0)
			{
				// The grid is built once and reused, which keeps the checkbox states across
				// refreshes.
				if(GeneratedCheckboxView == null)
				{
					var filtersView = new Grid { 
						ColumnDefinitions = {
							new ColumnDefinition { Width = new GridLength(44, GridUnitType.Absolute) }, // Package Icon
							new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) }, // Filter name
							new ColumnDefinition { Width = new GridLength(44, GridUnitType.Absolute) } // Checkbox
						},
						RowDefinitions = {
							new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) } 
						},
						VerticalOptions = LayoutOptions.FillAndExpand,
						Style = (Style)Application.Current.Resources["StoreListHeaderStyle"]
					};
					
					// Add filter options
					for(int i = 0; i < Filters.Length; i++)
					{
						// Filter rows sit at even indices and separators at odd ones. For i = 2,
						// the separator goes in row 3 and the filter in row 4.
						int row = i * 2;

						if(i > 0) // Adds break
						{
							filtersView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }); 
							// Spans columns 0 to 2, since the end index 3 is exclusive, in the
							// single 1-unit row just before this filter's row.
							filtersView.Children.Add(new BoxView { BackgroundColor = Color.Gray }, 0, 3, row - 1, row);
							filtersView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
						}

						// FriendlyName wins when it is set; otherwise the label is the intro text
						// plus the resource keyed by the filter's Name.
						var filterName = !string.IsNullOrEmpty(Filters[i].FriendlyName) ? Filters[i].FriendlyName :
							AppResources.Get("StoreFilterLabelIntro") + " " + AppResources.Get("StoreFilterLabel_" + Filters[i].Name); 

						// Package icon
						var packageIcon = new StackLayout { 
							HeightRequest = 40,
							Children = {
								new Label { 
									Style = (Style)Application.Current.Resources["StoreFilterFontIconStyle"],
									Text = Filters[i].FontImageSource,
									HeightRequest = 40,
									Margin = new Thickness(0, 10, 0, 0)
								}
							}
						};
						// The icon and the checkbox carry the filter name so a screen reader
						// announces which filter they belong to.
						packageIcon.SetValue(AutomationProperties.NameProperty, filterName); 
						packageIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
						filtersView.Children.Add(packageIcon, 0, row);

						// Filter name
						var filterNameStack = new StackLayout {
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Children = {
								new Label {
									Style = (Style)Application.Current.Resources["StoreFilterLabelStyle"],
									VerticalOptions = LayoutOptions.CenterAndExpand,
									Text = filterName
								}
							}
						};
						filtersView.Children.Add(filterNameStack, 1, row);

						// Checkbox
						var checkBox = new UIControls.CheckBox();
						checkBox.SetValue(AutomationProperties.NameProperty, filterName); 
						checkBox.SetValue(AutomationProperties.HelpTextProperty, "Double tap to check or uncheck"); 
						checkBox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
						// Starts from FiltersChecked, so a pharmacy filter pre-checked in
						// SetupProcess appears checked.
						checkBox.Checked = FiltersChecked[i];
						// The for variable i is one variable shared by all iterations. Copying it
						// gives each handler its own index; without the copy, every handler would
						// see the final value of i.
						var idx = i;
						checkBox.ValueChanged += (object source, System.EventArgs args) => {
							FiltersChecked[idx] = ((UIControls.CheckBox)source).Checked;

							// Change filter
							UpdateStoreFilters();
						};
						filtersView.Children.Add(checkBox, 2, row);
					}

					// Setup Checkboxes View
					CheckboxesView.Children.Add(filtersView);
					
					// Setup show more/less button
					var FilterButton = new Button { 
						Text = AppResources.Get("StoreFilter_ShowButtonLabel"),
						WidthRequest = Screen.Width,
						Style = (Style)Application.Current.Resources["FilterShowHideButtonStyle"]
					};
					FilterButton.Clicked += delegate(object s, System.EventArgs e) { OnFilterClicked(FilterButton); };
					FilterButton.SetValue(AutomationProperties.NameProperty, AppResources.Get("StoreFilter_ShowButtonLabel"));
					FilterButton.SetValue(AutomationProperties.HelpTextProperty, "Double tap to expand filters");
					FilterButton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
					CheckboxesView.Children.Add(FilterButton);

					// Starts collapsed unless areFiltersVisible is already true.
					filtersView.IsVisible = areFiltersVisible;

					GeneratedCheckboxView = filtersView;
				}
			}
			else
			{
				CheckboxesView.IsVisible = false;
			}
		}

		public async Task ShowFilters() 
		{
			// Resets the offsets so the slide always starts from the resting position.
			CheckboxesView.TranslationY = 0;
			CheckboxesView.Children[0].IsVisible = true;
			StoreListView.TranslationY = 0;
			StoreMapView.TranslationY = 0;

			// Places the panel so its bottom 80 units cover the collapsed band. With FilterHeight
			// 300 it starts at y -220, and the 220-unit slide brings it to y 0.
			AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, -FilterHeight + 80, Screen.Width, FilterHeight));
			AbsoluteLayout.SetLayoutBounds(Divider, new Rectangle(0, 78, Screen.Width, 3));

			await Task.WhenAll(
				CheckboxesView.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn), 
				Divider.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn),
				StoreListView.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn),
				StoreMapView.TranslateTo(0, FilterHeight - 80, animateDuration, Easing.SinIn)
			);

			// Resized only after the slide; at y 80 plus the 220 offset, the views begin at 300,
			// right under the panel.
			AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(FilterHeight)));
			AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(FilterHeight)));
		}

		public async Task HideFilters() 
		{			
			// Resized before sliding back so the views don't leave a gap while moving up.
			AbsoluteLayout.SetLayoutBounds(StoreListView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(80)));
			AbsoluteLayout.SetLayoutBounds(StoreMapView, new Rectangle(0, 80, Screen.Width, GetMapViewHeight(80)));

			await Task.WhenAll(
				CheckboxesView.TranslateTo(0, 0, animateDuration, Easing.SinIn), 
				Divider.TranslateTo(0, 0, animateDuration, Easing.SinIn),
				StoreListView.TranslateTo(0, 0, animateDuration, Easing.SinIn),
				StoreMapView.TranslateTo(0, 0, animateDuration, Easing.SinIn)
			);

			// Hidden only after the slide so the grid stays visible while it retracts; then the
			// panel returns to the 80-unit band.
			CheckboxesView.Children[0].IsVisible = false;
			AbsoluteLayout.SetLayoutBounds(CheckboxesView, new Rectangle(0, 0, Screen.Width, 80));
			AbsoluteLayout.SetLayoutBounds(Divider, new Rectangle(0, 78, Screen.Width, 3));
		}

		/// <summary>
		/// The button text and accessibility hints are swapped to describe the next action before
		/// the animation is awaited.
		/// </summary>
		public async Task OnFilterClicked(Button filterButton)
		{
			// Check to see if the filters are visible
			if(areFiltersVisible)
			{
				// Filters are open, hide them
				filterButton.Text = AppResources.Get("StoreFilter_ShowButtonLabel");
				filterButton.SetValue(AutomationProperties.NameProperty, AppResources.Get("StoreFilter_ShowButtonLabel"));
				filterButton.SetValue(AutomationProperties.HelpTextProperty, "Double tap to expand filters");

				areFiltersVisible = false;

				await HideFilters();
			}
			else 
			{
				// Filters are closed, open them
				filterButton.Text = AppResources.Get("StoreFilter_HideButtonLabel");
				filterButton.SetValue(AutomationProperties.NameProperty, AppResources.Get("StoreFilter_HideButtonLabel"));
				filterButton.SetValue(AutomationProperties.HelpTextProperty, "Double tap to collapse filters");

				areFiltersVisible = true;

				await ShowFilters();
			}
		}

		/// <summary>
		/// When pharmacy is pre-checked the height ignores filterHeight and is the screen height
		/// minus 10. Otherwise, with Screen.Height 600 and filterHeight 300, it is 480 - 300 = 180.
		/// </summary>
		private double GetMapViewHeight(int filterHeight = 80)
		{
			if (checkPharmacyFilter) // Account for pharmacy notice
				return Screen.Height - 10;
			else 
				return Screen.Height * .8 - filterHeight;
		}
		#endregion

		#region Filter Logic Methods //////////////////////////////////////////////

		public string[] GetFilters()
		{
			// The indexed Where pairs Filters[i] with FiltersChecked[i]; it returns an empty array
			// when nothing is checked.
			var activeFilters = Filters.Where((f, i) => FiltersChecked[i]);
			return activeFilters.Select((f) => f.Name.ToLower()).ToArray();
		}

		public void UpdateStoreFilters()
		{
			var filters = GetFilters();
			// Both controls receive the same array.
			StoreListViewCtrl.UpdateStoreFilters(filters);
			StoreMapViewCtrl.UpdateStoreFilters(filters);
		}

		#endregion

		#region Store List Layout /////////////////////////////////////////////////

		public void LoadStoreListView() 
		{
			// The list view is built and added once and kept on refresh, and that build also
			// creates StoreListViewCtrl.
			if(GeneratedStoreListView == null)
			{
				// A hint label, then a header grid with column titles over a 1-unit dark divider
				// spanning all four columns, then the store list control itself.
				var storeListView = new StackLayout { 
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						new Label { 
							Text = AppResources.Get("StoreList_ScrollInstruction"),
							Style = (Style)Application.Current.Resources["ScrollLabel"]
						}, 
						new Grid {
							ColumnDefinitions = {
								new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) }, //0 - mileage
								new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) }, // 1 - address
								new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) }, // 2 - filter icons
								new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) } // 3 - >
							},
							RowDefinitions = {
								new RowDefinition { Height = new GridLength(18, GridUnitType.Absolute) },
								new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
							},
							VerticalOptions = LayoutOptions.FillAndExpand,
							BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
							Style = (Style)Application.Current.Resources["StoreListHeaderStyle"],
							Children = {
								{ 
									new Label { 
										Text = "Miles",
										Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"]
									}, 
									0, 0 
								},
								{ 
									new Label { 
										Text = "Address",
										Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"]
									}, 
									1, 0 
								},
								{ 
									new Label { 
										// Spans columns 2 and 3, the icons and the arrow column,
										// in row 0 only.
										Text = "Features",
										Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"]
									}, 
									2, 4, 0, 1 
								},
								{ new BoxView { BackgroundColor = Color.DarkGray }, 0, 4, 1, 2 }
							}
						},
						(StoreListViewCtrl = new StoreListView(Data, Data.currentStoreList, GetFilters(), this))
					}
				};
				GeneratedStoreListView = storeListView;
				StoreListView.Children.Add(GeneratedStoreListView);
			}
		}

		#endregion

		#region Store Map Layout /////////////////////////////////////////////////

		public void LoadStoreMapView() 
		{
			// A new map control is created and added on every call, and StoreMapViewCtrl refers to
			// the newest one. It is sized for the collapsed panel height of 80.
			StoreMapViewCtrl = new StoreMapView(Data, Data.currentStoreList, GetFilters(), GetMapViewHeight(80));
			// Hidden so the list tab is what shows first.
			StoreMapView.IsVisible = false;
			StoreMapView.Children.Add(StoreMapViewCtrl);
		}

		#endregion

		#region Content Framework Methods /////////////////////////////////////////

		protected override async Task<bool> OnBackActionAsync() {
			// The controller's back handling runs behind the activity indicator, and true is
			// returned only after it completes.
			await ShowActivityIndicator(async () => {
				await StoreLocatorController.BackBtnClicked(PageID, Data);
			});

			return true;
		}

		#endregion
	}
}
