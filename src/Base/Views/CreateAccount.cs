/*
 * Builds the account-creation form in code, binding its text boxes to the context's Data
 * properties, then keeps the main controls in fields and shows the layout as MainContent.
 */
#pragma warning disable 1591

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views {

    public partial class CreateAccount : BasePage {

        private StackLayout TopView;
        private UIControls.TextBox FirstName;
        private UIControls.TextBox LastName;
        private UIControls.TextBox Dob;
        private UIControls.TextBox RxNumber;
        private UIControls.TextBox Email;
        private UIControls.TextBox Username;
        private UIControls.TextBox Password;
        private UIControls.TextBox PasswordConfirm;
        private Label PasswordInstructions;
        private StackLayout ButtonsView;
        private UIControls.CheckBox TermsOfUse;
        private Button CreateAccountButton;

        private void InitializeComponent() {
            var rootLayout = new StackLayout();
            rootLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            rootLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            rootLayout.Style = (Style)FindResource("FormView");

            var topView = new StackLayout();
            topView.VerticalOptions = LayoutOptions.StartAndExpand;
            topView.HorizontalOptions = LayoutOptions.FillAndExpand;
            topView.Padding = new Thickness(0);
            topView.Spacing = 0;

            var instruction = new Label();
            instruction.Text = Localize("CreateAccount_Instruction");
            instruction.Style = (Style)FindResource("BaseLabel");
            topView.Children.Add(instruction);

            var requiredLabel = new Label();
            requiredLabel.Text = Localize("Required_Fields_Label");
            requiredLabel.Margin = new Thickness(0, 30, 0, 0);
            requiredLabel.Style = (Style)FindResource("RequiredLabel");
            topView.Children.Add(requiredLabel);

            var personalHeader = new Label();
            personalHeader.Text = Localize("CreateAccount_Header2");
            personalHeader.TextColor = (Color)FindResource("MainColor1");
            personalHeader.FontAttributes = FontAttributes.Bold;
            personalHeader.Margin = new Thickness(0, 10, 0, 0);
            personalHeader.Style = (Style)FindResource("BaseLabel");
            topView.Children.Add(personalHeader);

            var personalForm = new StackLayout();
            personalForm.Spacing = 1;
            personalForm.BackgroundColor = (Color)FindResource("FormSeparatorColor");

            var firstName = new UIControls.TextBox();
            firstName.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.FirstName", BindingMode.TwoWay));
            firstName.SetValue(UIControls.TextBox.IsNameProperty, true);
            firstName.LabelText = Localize("Label_FirstName");
            firstName.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            firstName.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            firstName.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            firstName.SetValue(UIControls.TextBox.TopMarginProperty, 0d);
            personalForm.Children.Add(firstName);

            var lastName = new UIControls.TextBox();
            lastName.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.LastName", BindingMode.TwoWay));
            lastName.SetValue(UIControls.TextBox.IsNameProperty, true);
            lastName.LabelText = Localize("Label_LastName");
            lastName.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            lastName.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            lastName.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            personalForm.Children.Add(lastName);

            var dob = new UIControls.TextBox();
            dob.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.Dob", BindingMode.TwoWay));
            dob.SetValue(UIControls.TextBox.IsDateProperty, true);
            dob.SetValue(UIControls.TextBox.KeyboardTypeProperty, Keyboard.Numeric);
            dob.SetValue(UIControls.TextBox.PlaceHolderProperty, "mm/dd/yyyy");
            dob.LabelText = Localize("Label_Birthdate");
            dob.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            dob.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            dob.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            personalForm.Children.Add(dob);

            var rxNumber = new UIControls.TextBox();
            rxNumber.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.RxNumber", BindingMode.TwoWay));
            rxNumber.LabelText = Localize("Label_RxNumber");
            rxNumber.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            rxNumber.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            rxNumber.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            rxNumber.SetValue(UIControls.TextBox.KeyboardTypeProperty, Keyboard.Numeric);
            personalForm.Children.Add(rxNumber);

            var email = new UIControls.TextBox();
            email.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.Email", BindingMode.TwoWay));
            email.LabelText = Localize("Label_Email");
            email.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            email.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            email.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            email.SetValue(UIControls.TextBox.KeyboardTypeProperty, Keyboard.Email);
            personalForm.Children.Add(email);

            var personalSpacer = new BoxView();
            personalSpacer.HeightRequest = 1;
            personalSpacer.BackgroundColor = (Color)FindResource("FormBackgroundColor");
            personalForm.Children.Add(personalSpacer);
            topView.Children.Add(personalForm);

            var storeHeader = new Label();
            storeHeader.Text = Localize("CreateAccount_SelectStoreHeader");
            storeHeader.TextColor = (Color)FindResource("MainColor1");
            storeHeader.FontAttributes = FontAttributes.Bold;
            storeHeader.Margin = new Thickness(0, 30, 0, 0);
            storeHeader.Style = (Style)FindResource("BaseLabel");
            topView.Children.Add(storeHeader);

            var storeLayout = new StackLayout();
            storeLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            storeLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            storeLayout.Padding = new Thickness(0);
            storeLayout.Spacing = 20;

            var storeSelectControl = new UIControls.SelectedStoreView();
            storeSelectControl.SetBinding(UIControls.SelectedStoreView.StoreProperty, new Binding("Data.SelectedStore"));
            storeSelectControl.SetBinding(UIControls.SelectedStoreView.ClickCommandProperty, new Binding("StoreClicked"));
            storeLayout.Children.Add(storeSelectControl);

            var storeSpacer = new BoxView();
            storeSpacer.HeightRequest = 1;
            storeSpacer.BackgroundColor = (Color)FindResource("FormBackgroundColor");
            storeLayout.Children.Add(storeSpacer);
            topView.Children.Add(storeLayout);

            var loginHeader = new Label();
            loginHeader.Text = Localize("CreateAccount_Header3");
            loginHeader.TextColor = (Color)FindResource("MainColor1");
            loginHeader.FontAttributes = FontAttributes.Bold;
            loginHeader.Margin = new Thickness(0, 30, 0, 0);
            loginHeader.Style = (Style)FindResource("BaseLabel");
            topView.Children.Add(loginHeader);

            var loginForm = new StackLayout();
            loginForm.Spacing = 1;
            loginForm.BackgroundColor = (Color)FindResource("FormSeparatorColor");

            var username = new UIControls.TextBox();
            username.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.Username"));
            username.LabelText = Localize("Label_Username");
            username.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            username.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            username.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            username.SetValue(UIControls.TextBox.TopMarginProperty, 0d);
            username.SetValue(UIControls.TextBox.KeyboardTypeProperty, Keyboard.Email);
            loginForm.Children.Add(username);

            var password = new UIControls.TextBox();
            password.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.Password"));
            password.LabelText = Localize("Label_Password");
            password.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            password.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            password.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            password.SetValue(UIControls.TextBox.IsPasswordProperty, true);
            loginForm.Children.Add(password);

            var passwordConfirm = new UIControls.TextBox();
            passwordConfirm.SetBinding(UIControls.TextBox.TextProperty, new Binding("Data.PasswordConfirm"));
            passwordConfirm.LabelText = Localize("Label_PasswordConfirm");
            passwordConfirm.SetValue(UIControls.TextBox.IsRequiredProperty, true);
            passwordConfirm.LabelTextColor = (Color)FindResource("FormTextBoxLabelColor");
            passwordConfirm.SetBinding(UIControls.TextBox.LabelTextWidthProperty, new Binding("LabelWidth"));
            passwordConfirm.SetValue(UIControls.TextBox.IsPasswordProperty, true);
            passwordConfirm.PlaceHolder = Localize("Label_PasswordConfirmHint");
            loginForm.Children.Add(passwordConfirm);

            var loginSpacer = new BoxView();
            loginSpacer.HeightRequest = 10;
            loginSpacer.BackgroundColor = (Color)FindResource("FormBackgroundColor");
            loginForm.Children.Add(loginSpacer);
            topView.Children.Add(loginForm);

            var passwordInstructions = new Label();
            passwordInstructions.BackgroundColor = (Color)FindResource("FormBackgroundColor");
            passwordInstructions.Style = (Style)FindResource("CreateAccountPasswordRestrictions");
            topView.Children.Add(passwordInstructions);

            var bottomSpacer = new BoxView();
            bottomSpacer.HeightRequest = 25;
            bottomSpacer.BackgroundColor = (Color)FindResource("FormBackgroundColor");
            topView.Children.Add(bottomSpacer);
            rootLayout.Children.Add(topView);

            var buttonsView = new StackLayout();
            buttonsView.VerticalOptions = LayoutOptions.EndAndExpand;
            buttonsView.HorizontalOptions = LayoutOptions.Fill;
            buttonsView.Padding = new Thickness(0);
            buttonsView.Spacing = 10;

            var termsGrid = new Grid();
            termsGrid.BackgroundColor = (Color)FindResource("FormBackgroundColor");
            termsGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            termsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("EnabledHealthSMS"));
            termsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            termsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            termsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var termsOfUse = new UIControls.CheckBox();
            termsOfUse.ValueChanged += OnTermsCheckbox_ValueChanged;
            AutomationProperties.SetHelpText(termsOfUse, Localize("AccountTOS_CheckboxLabel"));
            AutomationProperties.SetIsInAccessibleTree(termsOfUse, true);
            AutomationProperties.SetName(termsOfUse, Localize("AccountTOS_CheckboxLabel"));
            Grid.SetColumn(termsOfUse, 0);
            Grid.SetRow(termsOfUse, 0);
            termsGrid.Children.Add(termsOfUse);

            var termsLabel = new Label();
            termsLabel.HorizontalOptions = LayoutOptions.Start;
            termsLabel.VerticalOptions = LayoutOptions.Center;
            Grid.SetColumn(termsLabel, 1);
            Grid.SetRow(termsLabel, 0);
            termsLabel.Style = (Style)FindResource("CreateAccountTermsOfUseLabel");

            var termsText = new FormattedString();
            var checkboxSpan = new Span();
            checkboxSpan.Text = Localize("AccountTOS_CheckboxLabel");
            termsText.Spans.Add(checkboxSpan);

            var linkSpan = new Span();
            linkSpan.Text = Localize("AccountTOS_LinkLabel");
            linkSpan.TextColor = (Color)FindResource("MainColor1");
            var linkTap = new TapGestureRecognizer();
            linkTap.Tapped += ViewTerms_Clicked;
            linkTap.NumberOfTapsRequired = 1;
            linkSpan.GestureRecognizers.Add(linkTap);
            termsText.Spans.Add(linkSpan);

            termsLabel.FormattedText = termsText;
            termsGrid.Children.Add(termsLabel);
            buttonsView.Children.Add(termsGrid);

            var createAccountButton = new Button();
            createAccountButton.Style = (Style)FindResource("ColorButton");
            createAccountButton.Text = Localize("CreateAccount_CreateBtn");
            createAccountButton.Clicked += Create_Clicked;
            AutomationProperties.SetName(createAccountButton, Localize("CreateAccount_CreateBtn"));
            AutomationProperties.SetIsInAccessibleTree(createAccountButton, true);
            buttonsView.Children.Add(createAccountButton);

            var cancelButton = new Button();
            cancelButton.Style = (Style)FindResource("WhiteButton");
            cancelButton.Text = Localize("Btn_Cancel");
            cancelButton.Clicked += Cancel_Clicked;
            AutomationProperties.SetName(cancelButton, Localize("Btn_Cancel"));
            AutomationProperties.SetIsInAccessibleTree(cancelButton, true);
            buttonsView.Children.Add(cancelButton);
            rootLayout.Children.Add(buttonsView);

            this.TopView = topView;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.Dob = dob;
            this.RxNumber = rxNumber;
            this.Email = email;
            this.Username = username;
            this.Password = password;
            this.PasswordConfirm = passwordConfirm;
            this.PasswordInstructions = passwordInstructions;
            this.ButtonsView = buttonsView;
            this.TermsOfUse = termsOfUse;
            this.CreateAccountButton = createAccountButton;

            this.MainContent = rootLayout;
        }

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application-wide
        /// dictionary when the key is absent here.
        /// </summary>
        private object FindResource(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Calls the translation markup extension directly, passing no service provider, and casts
        /// its result to string.
        /// </summary>
        private static string Localize(string key) {
            return (string)new i18n.AppText { Text = key }.ProvideValue(null);
        }
    }
}
