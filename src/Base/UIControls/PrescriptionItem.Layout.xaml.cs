/*
 * Builds a prescription card in code: a white, shadowed frame holding a grid of drug name, Rx
 * number, refills, expiry and store, plus an autofill line and a refill check box. The frame's
 * binding context is the control itself, so every binding path here names one of its own
 * properties. Each value label runs the bound Prescription through its own converter.
 */
using TorvaNia.Base.i18n;
using TorvaNia.Base.UIControls.PrescriptionItemConverter;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
	public partial class PrescriptionItem : ContentView
	{
		private PrescriptionItem @this;
		private BatchRefillCheckBox refillCheckBox;

		/// <summary>
		/// Columns are caption (80 wide), value (the rest), chevron (20) and check box (auto). Rows
		/// 0 to 5 hold the name, the four caption-value pairs and the autofill line. A tap runs
		/// ClickCommand with Prescription as its parameter. The check box and the autofill line
		/// show only while IsRefillable and IsAutofill are true.
		/// </summary>
		private void InitializeComponent()
		{
			DrugNameConverter drugNameConverter = new DrugNameConverter();
			RxConverter rxConverter = new RxConverter();
			RefillRemainConverter refillRemainConverter = new RefillRemainConverter();
			ExpiresConverter expiresConverter = new ExpiresConverter();
			FacilityIdConverter facilityIdConverter = new FacilityIdConverter();

			ResourceDictionary resourceDictionary = new ResourceDictionary();
			this.@this = this;
			refillCheckBox = new BatchRefillCheckBox();
			Resources = resourceDictionary;
			resourceDictionary.Add("drugNameConverter", drugNameConverter);
			resourceDictionary.Add("rxConverter", rxConverter);
			resourceDictionary.Add("refillRemainConverter", refillRemainConverter);
			resourceDictionary.Add("expiresConverter", expiresConverter);
			resourceDictionary.Add("facilityIdConverter", facilityIdConverter);
			Resources = resourceDictionary;

			Frame frame = new Frame
			{
				HasShadow = true,
				CornerRadius = 0f,
				Margin = new Thickness(15.0, 5.0),
				Padding = new Thickness(0.0),
				BindingContext = this,
				BackgroundColor = Color.White
			};

			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClickCommand"));
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Prescription"));
			frame.GestureRecognizers.Add(tapGestureRecognizer);

			Grid grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80.0) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20.0) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			for (int row = 0; row < 6; row++)
			{
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}

			Label chevronLabel = new Label
			{
				Style = GetStyle("RightChevronIconStyle"),
				Text = "5"
			};
			Grid.SetRow(chevronLabel, 0);
			Grid.SetColumn(chevronLabel, 2);
			Grid.SetRowSpan(chevronLabel, 6);
			grid.Children.Add(chevronLabel);

			Grid.SetRow(refillCheckBox, 0);
			Grid.SetColumn(refillCheckBox, 3);
			Grid.SetRowSpan(refillCheckBox, 6);
			refillCheckBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRefillable"));
			refillCheckBox.VerticalOptions = LayoutOptions.Fill;
			refillCheckBox.WidthRequest = 70.0;
			AutomationProperties.SetIsInAccessibleTree(refillCheckBox, true);
			AutomationProperties.SetName(refillCheckBox, "Refill check box");
			grid.Children.Add(refillCheckBox);

			Label drugNameLabel = new Label
			{
				Margin = new Thickness(15.0, 15.0, 0.0, 0.0),
				Style = GetStyle("PrescriptionDrugNameStyle"),
				LineBreakMode = LineBreakMode.TailTruncation
			};
			Grid.SetRow(drugNameLabel, 0);
			Grid.SetColumn(drugNameLabel, 0);
			Grid.SetColumnSpan(drugNameLabel, 3);
			BindPrescription(drugNameLabel, drugNameConverter);
			grid.Children.Add(drugNameLabel);

			Label rxCaptionLabel = CreateCaptionLabel(1, "PrescriptionItem_RxLabel");
			rxCaptionLabel.Margin = new Thickness(15.0, 0.0, 0.0, 0.0);
			grid.Children.Add(rxCaptionLabel);
			grid.Children.Add(CreateValueLabel(1, rxConverter));

			Label refillsCaptionLabel = CreateCaptionLabel(2, "PrescriptionItem_RefillsLabel");
			refillsCaptionLabel.Margin = new Thickness(15.0, 0.0, 0.0, 0.0);
			grid.Children.Add(refillsCaptionLabel);
			grid.Children.Add(CreateValueLabel(2, refillRemainConverter));

			Label expiresCaptionLabel = CreateCaptionLabel(3, "PrescriptionItem_ExpiresLabel");
			expiresCaptionLabel.Margin = new Thickness(15.0, 0.0, 0.0, 0.0);
			grid.Children.Add(expiresCaptionLabel);
			grid.Children.Add(CreateValueLabel(3, expiresConverter));

			Label storeIdCaptionLabel = CreateCaptionLabel(4, "PrescriptionItem_StoreIdLabel");
			storeIdCaptionLabel.SetBinding(View.MarginProperty, new Binding("LastLabelMargin"));
			grid.Children.Add(storeIdCaptionLabel);
			grid.Children.Add(CreateValueLabel(4, facilityIdConverter));

			StackLayout autofillLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(6.0, 0.0, 0.0, 15.0),
				Spacing = 0.0
			};
			Grid.SetRow(autofillLayout, 5);
			Grid.SetColumn(autofillLayout, 0);
			Grid.SetColumnSpan(autofillLayout, 2);
			autofillLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAutofill"));

			Label autofillIconLabel = new Label
			{
				Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
				Style = GetStyle("AutoRefill_FontIcontStyle"),
				Text = "R"
			};
			autofillLayout.Children.Add(autofillIconLabel);

			Label autofillLabel = new Label
			{
				Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
				Text = Localize("PrescriptionDetail_AutofillLabel"),
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = GetStyle("BaseLabel")
			};
			AutomationProperties.SetIsInAccessibleTree(autofillLabel, true);
			AutomationProperties.SetName(autofillLabel, "Auto-refill is on");
			autofillLayout.Children.Add(autofillLabel);

			grid.Children.Add(autofillLayout);
			frame.Content = grid;
			Content = frame;
		}

		private static Label CreateCaptionLabel(int row, string textKey)
		{
			// Localized once at build time, so the captions do not follow a later language change.
			string text = Localize(textKey);
			Label label = new Label
			{
				Text = text,
				Style = GetStyle("PrescriptionLabelStyle"),
				LineBreakMode = LineBreakMode.TailTruncation
			};
			Grid.SetRow(label, row);
			// Captions sit in column 0, which is fixed at 80 units wide, so longer translations
			// are cut off at the tail.
			Grid.SetColumn(label, 0);
			AutomationProperties.SetHelpText(label, text);
			AutomationProperties.SetIsInAccessibleTree(label, true);
			AutomationProperties.SetName(label, text);
			return label;
		}

		/// <summary>
		/// Values go in column 1, beside the caption in the same row.
		/// </summary>
		private static Label CreateValueLabel(int row, IValueConverter converter)
		{
			Label label = new Label
			{
				Style = GetStyle("BaseLabel"),
				LineBreakMode = LineBreakMode.TailTruncation
			};
			Grid.SetRow(label, row);
			Grid.SetColumn(label, 1);
			BindPrescription(label, converter);
			return label;
		}

		private static void BindPrescription(Label label, IValueConverter converter)
		{
			// Text, help text and accessible name share one path and converter, so screen readers
			// announce exactly the displayed value.
			label.SetBinding(Label.TextProperty, new Binding("Prescription", converter: converter));
			label.SetBinding(AutomationProperties.HelpTextProperty, new Binding("Prescription", converter: converter));
			AutomationProperties.SetIsInAccessibleTree(label, true);
			label.SetBinding(AutomationProperties.NameProperty, new Binding("Prescription", converter: converter));
		}

		private static Style GetStyle(string key)
		{
			// Throws KeyNotFoundException if the key is missing from the application resources,
			// and InvalidCastException if the entry is not a Style, so every style named here must
			// be defined app-wide before the card is built.
			return (Style)Application.Current.Resources[key];
		}

		private static string Localize(string key)
		{
			// ProvideValue gets a null service provider, so AppText must not need one.
			return (string)new AppText { Text = key }.ProvideValue(null);
		}
	}
}
