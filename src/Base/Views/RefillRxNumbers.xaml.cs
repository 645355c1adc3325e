/*
 * Collects the patient's name and up to ten prescription numbers for a refill, then hands the
 * filled RefillModel to RefillController to pick the next page. Each number sits in an RxTextBox
 * inside RxNumbersContainer, and a fresh blank box is added once the last box gets text, either
 * typed or scanned. Both paths first check the number against every other box and reject repeats.
 * The boxes are rebuilt from Data.RxNumbers on construction and read back into it by GetRxNumbers
 * when Continue is pressed. A hidden extra box beyond the tenth keeps a spare ready, and it is
 * revealed when any box is removed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.BarcodeScannerRx;
using TorvaNia.Base.Controllers;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillRxNumbers : BasePage
    {
        /// <summary>
        /// Box and text from the previous manual duplicate check, kept so a repeated completion
        /// event for the same box and value on Android can be skipped.
        /// </summary>
        TorvaNia.Base.UIControls.RxTextBox LastDupTextBox;
        string LastDupTextValue;
        /// <summary>
        /// Passed to RefillController.BackBtnClicked so it knows which refill step the back action
        /// comes from.
        /// </summary>
        RefillPages PageID = RefillPages.RxNumbers;

        public RefillModel Data { get; set; }
        /// <summary>
        /// Walks every child and keeps the last RxTextBox seen, so it returns the final box in
        /// container order, or null when the container holds none.
        /// </summary>
        TorvaNia.Base.UIControls.RxTextBox lastRx
        {
            get
            {
                TorvaNia.Base.UIControls.RxTextBox lastRx = null;

                foreach (View view in RxNumbersContainer.Children)
                {
                    if (view.GetType() == typeof(TorvaNia.Base.UIControls.RxTextBox))
                    {
                        lastRx = (TorvaNia.Base.UIControls.RxTextBox)view;
                    }
                }

                return lastRx;
            }
        }

        public RefillRxNumbers(RefillModel data)
        {
            Data = data;
            Content.BindingContext = this;
            InitializeComponent();

            TitleBar.TitleBarText = i18n.AppResources.Get("RefillRx_Title");

            LoadRxNumbersView();

            // Removing any box makes the last box visible and enabled, so a box that was added
            // hidden past the limit takes the freed place.
            RxNumbersContainer.ChildRemoved += (s, e) =>
            {
                lastRx.IsVisible = true;
                lastRx.IsEnabled = true;
            };
        }

        public Command StoreClicked
        {
            get
            {
                return new Command(() =>
                {
                    // Contact may not exist yet on a new refill, so it is created before the last
                    // name is copied in and carried along to the store search.
                    if (Data.Contact == null)
                    {
                        Data.Contact = new RxWebApi.ContactInfo();
                    }

                    Data.Contact.nvcLastName = LastName.Text;

                    StoreLocatorModel model = new StoreLocatorModel
                    {
                        Process = MainProcesses.Refill,
                        ProcessModel = Data
                    };

                    var nextPage = StoreLocatorController.ShowStoreSearch(model);
                    NavController.SwitchPage(nextPage, true, 1);
                });
            }
        }


        public Command ScannerClicked
        {
            get
            {
                return new Command(() =>
                {
                    // Scanning only starts when the Scandit scanner is configured. The handler is
                    // attached before the scan starts so the result is not missed.
                    if (Configs.AppConfigs.IsUsingScandit)
                    {
                        IScannerRx scanner = DependencyService.Get<IScannerRx>();
                        scanner.ScanCompleted += OnScanCompleted;
                        scanner.StartScan(this, "BarcodeScanner_Title", "BarcodeScanner_Instruction");
                    }
                });
            }
        }

        private async void OnScanCompleted(object source, EventArgs args)
        {
            // The handler detaches itself first, so one subscription serves one scan result.
            IScannerRx scanner = DependencyService.Get<IScannerRx>();
            scanner.ScanCompleted -= OnScanCompleted;

            // A cancelled scan is ignored and leaves the boxes unchanged.
            var result = (BarcodeScanner.ScannerResult)args;

            if (!result.IsCancel)
            {
                try
                {
                    var parsedBarcodeValue = await RefillController.ParseRxNumber(result.Barcode);
                    Analytics.LogInfo("Barcode success", "RefillNum");

                    // Parsing finishes off the UI path, so the box update and any duplicate alert
                    // are marshalled back onto the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await InsertScannedRxNumber(parsedBarcodeValue);
                    });
                }
                catch (UserException ex)
                {
                    Analytics.LogException(ex, "RefillNum_failed_barcode_parse");

                    // The exception's alignment code maps -1 to Start, 0 to Center and 1 to End.
                    // Any other value keeps the Center default.
                    TextAlignment alignment = TextAlignment.Center;
                    switch (ex.TextAlignment)
                    {
                        case -1:
                            alignment = TextAlignment.Start;
                            break;
                        case 0:
                            alignment = TextAlignment.Center;
                            break;
                        case 1:
                            alignment = TextAlignment.End;
                            break;
                    }

                    await ShowAlertAsync(
                        ex.Title,
                        ex.Message,
                        "OK",
                        alignment
                    );
                }
            }
        }

        private async Task InsertScannedRxNumber(string parsedBarcodeValue)
        {
            bool hasDup = await CheckForDuplicatesScanner(parsedBarcodeValue);
            if (!hasDup)
            {
                // Writes into LastRxTextBox, not lastRx, so once the hidden overflow box exists
                // the value goes into the last visible box.
                LastRxTextBox.Text = parsedBarcodeValue;
                // Marks a scanned number. Manual entry sets Typed in
                // OnRxTextBoxCompleted.
                LastRxTextBox.RxEntryMethod = (int)RxEntryMethod.Scanned;
                // The box now has text, so this adds the next blank box when the last box is
                // filled.
                CheckAddNewRxTextBox();
            }
        }

        private async Task<bool> CheckForDuplicatesScanner(string sBarcodeValue)
        {
            // Gathers the distinct non-empty box texts. The match is an exact string comparison,
            // so boxes "123" and "" make a scanned "123" a duplicate that is alerted and not
            // inserted.
            var rxNumberList = new List<string>();
            foreach (View view in RxNumbersContainer.Children)
            {
                if (view.GetType() == typeof(TorvaNia.Base.UIControls.RxTextBox))
                {
                    TorvaNia.Base.UIControls.RxTextBox rxTxt = (TorvaNia.Base.UIControls.RxTextBox)view;
                    if (!string.IsNullOrEmpty(rxTxt.Text))
                    {
                        if (!rxNumberList.Contains(rxTxt.Text))
                        {
                            rxNumberList.Add(rxTxt.Text);
                        }
                    }
                }
            }

            if (rxNumberList.Contains(sBarcodeValue))
            {
                await ShowAlertAsync(
                    i18n.AppResources.Get("RefillNumbers_AlertTitle"),
                    string.Format("The rx# {0} is already in the list.", sBarcodeValue));

                return true;
            }
            return false;
        }

        public string RefillRx_Instruction1
        {
            get
            {
                // Chooses the instruction text that mentions scanning only when the barcode
                // scanner is enabled.
                if (Configs.AppConfigs.BarcodeScannerEnabled)
                {
                    return i18n.AppResources.Get("RefillRx_Instruction1");
                }

                return i18n.AppResources.Get("RefillRx_Instruction1NoScanner");
            }
        }

        private void LoadRxNumbersView()
        {
            if (Data.RxNumbers != null && Data.RxNumbers.Count > 0)
            {
                for (int idx = 0; idx < Data.RxNumbers.Count; idx++)
                {
                    // Each saved number keeps its entry method and store ID, so they survive a
                    // round trip through GetRxNumbers. Only the first saved box is required.
                    var obj = Data.RxNumbers[idx];

                    AddNewRxTextBox(
                        obj.RxNumber,
                        true,
                        (idx == 0),
                        obj.RxEntryMethod,
                        obj.vcCompanyStoreID
                        );
                }
            }

            // The blank box goes after the saved numbers. With ten saved it is added hidden,
            // keeping the visible limit at ten. It is required only when no number is saved, as
            // otherwise the first saved box is the required one.
            if (Data.RxNumbers == null || Data.RxNumbers.Count < 10)
            {
                AddNewRxTextBox("", true, Data.RxNumbers == null || Data.RxNumbers.Count == 0);
            }
            else
            {
                AddNewRxTextBox("", false, true);
            }
        }

        /// <summary>
        /// Enabled state is copied from the page. New boxes default to Typed with no store ID.
        /// </summary>
        private void AddNewRxTextBox(string text, bool isVisible = true, bool required = false, int method = (int)RxEntryMethod.Typed, string vcCompanyStoreID = "")
        {
            var newRxTextBox = new TorvaNia.Base.UIControls.RxTextBox
            {
                IsVisible = isVisible,
                IsEnabled = IsEnabled,
                IsRequired = required,
                Text = text,
                RxEntryMethod = method,
                CompanyStoreID = vcCompanyStoreID
            };
            newRxTextBox.EntryTextCompleted += OnRxTextBoxCompleted;
            // Inserting at Count - 1 places every box before the container's final child, so that
            // child stays last.
            RxNumbersContainer.Children.Insert(RxNumbersContainer.Children.Count - 1, newRxTextBox);
        }


        private void CheckAddNewRxTextBox(string text = "")
        {
            // A box is added only when none exists or the last box already has text, so at most
            // one blank box trails. For example, with nine boxes plus the final child (ten
            // children) the tenth box is added visible. With ten boxes (eleven children) the next
            // one is added hidden.
            if (lastRx == null || !string.IsNullOrEmpty(lastRx.Text))
            {
                if (RxNumbersContainer.Children.Count > 10)
                {
                    AddNewRxTextBox(text, false);
                }
                else
                {
                    AddNewRxTextBox(text);
                }
            }
        }

        private List<RxNumberInfo> GetRxNumbers()
        {
            // Only non-empty boxes are returned, in screen order. IsAutofill is copied from the
            // saved entry with the same number, or false when no saved entry matches.
            var rxNumbers = new List<RxNumberInfo>();

            foreach (View view in RxNumbersContainer.Children)
            {
                if (view.GetType() == typeof(TorvaNia.Base.UIControls.RxTextBox))
                {
                    TorvaNia.Base.UIControls.RxTextBox rxTxt = (TorvaNia.Base.UIControls.RxTextBox)view;
                    if (!string.IsNullOrEmpty(rxTxt.Text))
                    {
                        rxNumbers.Add(new RxNumberInfo
                        {
                            RxNumber = rxTxt.Text,
                            IsAutofill = Data.RxNumbers?.Find(rx => rx.RxNumber == rxTxt.Text)?.IsAutofill ?? false,
                            RxEntryMethod = rxTxt.RxEntryMethod,
                            vcCompanyStoreID = rxTxt.CompanyStoreID
                        });
                    }
                }
            }

            return rxNumbers;
        }

        private TorvaNia.Base.UIControls.RxTextBox LastRxTextBox
        {
            get
            {
                // Past eleven children the final box is the hidden overflow box, so this steps
                // back one more place to the last visible box. Otherwise it takes the box just
                // before the final child.
                if (RxNumbersContainer.Children.Count > 11)
                {
                    return (TorvaNia.Base.UIControls.RxTextBox)RxNumbersContainer.Children[RxNumbersContainer.Children.Count - 3];
                }
                else
                {
                    return (TorvaNia.Base.UIControls.RxTextBox)RxNumbersContainer.Children[RxNumbersContainer.Children.Count - 2];
                }
            }
        }

        private async Task<bool> CheckForDuplicatesManual(TorvaNia.Base.UIControls.RxTextBox source)
        {
            //Android cursor focus is not working well so second event must be canceled
            if (Screen.IsAndroid && LastDupTextBox == source && LastDupTextValue == source.Text)
            {
                LastDupTextBox = null;
                LastDupTextValue = null;
                return true;
            }

            LastDupTextBox = source;
            LastDupTextValue = source.Text;

            //Parse Rx Number and remove trash if exists
            try
            {
                // A parse failure is ignored and the typed text is kept unchanged for the
                // duplicate scan.
                source.Text = await RefillController.ParseRxNumber(source.Text);
            }
            catch (Exception) { }

            var rxNumberList = new List<string>();
            // Boxes are scanned in order, and the first text seen twice ends the check. Both the
            // edited box and the box holding the later copy are emptied. If boxes A and B hold "5"
            // and A was edited, both A and B become empty.
            foreach (View view in RxNumbersContainer.Children)
            {
                if (view.GetType() == typeof(TorvaNia.Base.UIControls.RxTextBox))
                {
                    TorvaNia.Base.UIControls.RxTextBox rxTxt = (TorvaNia.Base.UIControls.RxTextBox)view;
                    if (!string.IsNullOrEmpty(rxTxt.Text))
                    {
                        if (!rxNumberList.Contains(rxTxt.Text))
                        {
                            rxNumberList.Add(rxTxt.Text);
                        }
                        else
                        {
                            await ShowAlertAsync(
                                i18n.AppResources.Get("RefillNumbers_AlertTitle"),
                                string.Format("The rx# {0} is already in the list.", source.Text));

                            source.Text = string.Empty;
                            rxTxt.Text = string.Empty;

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private async void OnRxTextBoxCompleted(TorvaNia.Base.UIControls.RxTextBox source, EventArgs args)
        {
            try
            {
                bool hasDup = await CheckForDuplicatesManual(source);
                if (!hasDup)
                {
                    // Completing a box by hand always marks it Typed, even if it first held a
                    // scanned value.
                    source.RxEntryMethod = (int)RxEntryMethod.Typed;
                    CheckAddNewRxTextBox();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the check or box handling is only logged, so the text box event
                // never throws into the UI.
                Analytics.LogException(ex, "RefillNum_failed_dupcheck");
            }
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            // Back is always reported as handled. The controller performs the navigation while the
            // activity indicator shows.
            await ShowActivityIndicator(async () => {
                await RefillController.BackBtnClicked(PageID, Data);               
            });
            return true;
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () => {

                // The last name is always required. The first name is required only when
                // EnableFirstNameForRefill is on, and the alert text names whichever rule applies.
                if (string.IsNullOrEmpty(LastName.Text) || (Configs.AppConfigs.EnableFirstNameForRefill && string.IsNullOrEmpty(FirstName.Text)))
                {
                    if (Configs.AppConfigs.EnableFirstNameForRefill)
                    {
                        await ShowAlertAsync(
                            i18n.AppResources.Get("RefillContact_AlertTitle"),
                            i18n.AppResources.Get("Label_InvalidName"),
                            null);
                    }
                    else
                    {
                        await ShowAlertAsync(
                            i18n.AppResources.Get("RefillContact_AlertTitle"),
                            i18n.AppResources.Get("Label_InvalidLastName"),
                            null);
                    }
                    // Stops inside the indicator action, so nothing in Data changes when
                    // validation fails.
                    return;
                }

                if (Data.Contact == null)
                {
                    Data.Contact = new RxWebApi.ContactInfo();
                }

                // The first name is cleared when the setting is off, so a stale value is not sent
                // with the contact.
                Data.Contact.nvcFirstName = Configs.AppConfigs.EnableFirstNameForRefill ? FirstName.Text : string.Empty;
                Data.Contact.nvcLastName = LastName.Text;
                Data.IsFinishedContact = true;
                // The contact is marked finished and saved before the numbers are read, so this
                // step runs even when no numbers were entered.
                await RefillController.InsertOrGetContactId(Data);

                Data.RxNumbers = GetRxNumbers();
                if (Data.RxNumbers.Count > 0)
                {
                    // IsFinishedRxNumber stays false until ParseRxNumbers succeeds on one of the
                    // paths below.
                    Data.IsFinishedRxNumber = false;

                    if (Data.SelectedStore != null)
                    {
                        // With a selected store, a null message proceeds at once. Type 1 with
                        // refills allowed asks for confirmation. Any other message is shown and
                        // the page stays.
                        var storeMessage = await RefillController.CheckForStoreMessages(Data.SelectedStore.iStoreID);
                        if (storeMessage == null)
                        {
                            Data.IsFinishedRxNumber = await RefillController.ParseRxNumbers(Data);

                            var nextPage = await RefillController.GetNextPage(Data);
                            NavController.SwitchPage(nextPage, true, 1);
                        }
                        else if (storeMessage.messageType == 1 && storeMessage.allowRefills == 1)
                        {
                            bool ok = await ShowDialog(
                                storeMessage.messageHeader,
                                storeMessage.messageBody,
                                "Continue",
                                "Cancel"
                                );

                            // Cancel in the dialog leaves the user on this page with the numbers
                            // already saved to Data.
                            if (ok)
                            {
                                Data.IsFinishedRxNumber = await RefillController.ParseRxNumbers(Data);

                                var nextPage = await RefillController.GetNextPage(Data);
                                NavController.SwitchPage(nextPage, true, 1);
                            }
                        }
                        else
                        {
                            await ShowAlertAsync(storeMessage.messageHeader, storeMessage.messageBody);
                        }
                    }
                    else
                    {
                        // With no store selected, the numbers are parsed and the flow moves on
                        // without a store message check.
                        Data.IsFinishedRxNumber = await RefillController.ParseRxNumbers(Data);

                        var nextPage = await RefillController.GetNextPage(Data);
                        NavController.SwitchPage(nextPage, true, 1);
                    }
                }
                else
                {
                    // Reached when every box is empty, since GetRxNumbers skips empty boxes.
                    await ShowAlertAsync(
                        i18n.AppResources.Get("RefillRx_AlertTitle"),
                        i18n.AppResources.Get("RefillRx_NoRx"));
                }

            }, i18n.AppResources.Get("RefillRx_AlertTitle"));
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            // Leaves for the home page without copying the current names or numbers into Data.
            NavController.GoHome();
        }

        async void Scanner_Clicked(object sender, EventArgs e)
        {
            // Same scan start as ScannerClicked, wired as a click event rather than a bound
            // command.
            if (Configs.AppConfigs.IsUsingScandit)
            {
                IScannerRx scanner = DependencyService.Get<IScannerRx>();
                scanner.ScanCompleted += OnScanCompleted;
                scanner.StartScan(this, "BarcodeScanner_Title", "BarcodeScanner_Instruction");
            }
        }
    }
}
