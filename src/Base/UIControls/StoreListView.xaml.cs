/*
 * Builds the list of stores for a store locator page and lets the user filter it, open a store's
 * details or save a store. The constructor keeps the model, stores and page, then fills StoreList
 * with a container holding a hidden "No stores listed" message followed by a "Stores container"
 * with one StoreListViewItem per store. UpdateStoreFilters finds those two children by their
 * AutomationProperties name, hides rows that fail the filters and shows the message only when no
 * row is left visible. Each row's tap handlers set Data.currentSelectedStore before handing Data
 * to StoreLocatorController.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Views;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreListView : ContentView
    {
        StoreLocatorModel Data;
        CompanyStore[] Stores;
        BasePageTabbed Page;

        public StoreListView(StoreLocatorModel data,
                             CompanyStore[] stores,
                             string[] filters,
                             BasePageTabbed basepage)
        {
            // These fields must be set before GetStoreList runs, because it reads Stores and its
            // tap handlers use Data and Page.
            Page = basepage;
            Data = data;
            Stores = stores;
            InitializeComponent();
            StoreList.Content = GetStoreList();
            // With no filters, every row keeps the visibility it was built with, so all stores
            // show.
            if (filters != null && filters.Length != 0)
            {
                UpdateStoreFilters(filters);
            }
        }

        public void UpdateStoreFilters(string[] filters)
        {
            // Nothing has been built yet, so there are no rows to filter.
            if (StoreList.Content == null)
            {
                return;
            }

            // Stays true unless at least one row ends up visible, and then decides whether the
            // empty message appears.
            bool isnostores = true;

            StackLayout stackstorelist = ((StackLayout)StoreList.Content);
            StackLayout nostores = null;

            foreach (View item in stackstorelist.Children)
            {
                // Children are told apart only by the names set in GetStoreList, so those strings
                // must match exactly.
                if (item.GetValue(AutomationProperties.NameProperty) != null)
                {
                    string nameproperty = item.GetValue(AutomationProperties.NameProperty).ToString();

                    if (nameproperty == "Stores container")
                    {
                        foreach (View stackitem in ((StackLayout)item).Children)
                        {
                            StoreListViewItem view = stackitem as StoreListViewItem;

                            if (view != null)
                            {
                                // A store must match every filter to stay visible. For example,
                                // with filters {"A","B"} and a store whose vcFilters holds only
                                // "A", "A" sets true, then "B" sets false and breaks, so the row
                                // is hidden. A store with null vcFilters passes every filter.
                                bool shouldshow = filters == null || filters.Length == 0; //default to showing everything if no filters given
													  
                                if (!shouldshow)
                                {
                                    foreach (string itemfilter in filters)
                                    {
                                        if (view.Store.vcFilters == null || view.Store.vcFilters.Contains(itemfilter))
                                        {
                                            shouldshow = true;
                                        }
                                        else
                                        {
                                            shouldshow = false;
                                            break;
                                        }
                                    }
                                }

                                view.IsVisible = shouldshow;
                                if (view.IsVisible)
                                {
                                    isnostores = false;
                                }
                            }
                        }
                    }
                    else if (nameproperty == "No stores listed")
                    {
                        nostores = (StackLayout)item;
                    }
                }
            }

            // The message is found only if a child named "No stores listed" exists.
            if (nostores != null)
            {
                nostores.IsVisible = isnostores;
            }
        }

        public StackLayout GetStoreList()
        {
            // Order matters for layout: the empty message sits above the store rows.
            StackLayout container = new StackLayout();

            //No store message           
            StackLayout nostores = new StackLayout
            {
                Padding = new Thickness(0, 10),
                IsVisible = false
            };

            nostores.SetValue(AutomationProperties.NameProperty, "No stores listed");
            nostores.SetValue(AutomationProperties.HelpTextProperty, AppText.Get("StoreList_NoStores"));

            nostores.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            Label nostorelabel =
                new Label
                {
                    Text = AppText.Get("StoreList_NoStores"),
                    Style = (Style)Application.Current.Resources["BaseLabel"]
                };

            nostores.Children.Add(nostorelabel);

            container.Children.Add(nostores);

            // Spacing of 1 leaves one-unit gaps between rows, where this container's background
            // colour can show.
            var stores = new StackLayout()
            {
                BackgroundColor = (Color)Application.Current.Resources["HomeCItemSeparatorColor"],
                Spacing = 1
            };

            stores.SetValue(AutomationProperties.NameProperty, "Stores container");

            container.Children.Add(stores);

            // With null Stores the container stays empty. The message also stays hidden unless
            // UpdateStoreFilters runs later.
            if (Stores != null)
            {
                //Populate store list
                foreach (CompanyStore store in Stores)
                {
                    var detailsTapped = new TapGestureRecognizer();
                    // Each lambda captures its own iteration's store, so tapping a row always
                    // selects that row's store.
                    detailsTapped.Tapped += (s, e) =>
                    {
                        Data.currentSelectedStore = store;
                        DetailsClicked();
                    };

                    var savetapped = new TapGestureRecognizer();
                    savetapped.Tapped += async (s, e) =>
                    {
                        // The check decides one of three paths: save straight away, confirm first,
                        // or only show a message.
                        var check = await RefillController.CheckForStoreMessages(store.iStoreID);
                        {
                            // A null result means there is no message for this store, so it is
                            // saved without asking.
                            if (check == null)
                            {
                                Data.currentSelectedStore = store;
                                ChooseStoreClicked();
                            }
                            else if (check.messageType == 1 && check.allowRefills == 1)
                            {
                                // A message with type 1 that allows refills lets the user confirm.
                                // Cancel leaves the selection unchanged.
                                var continueCheckout = await Page.ShowDialog(check.messageHeader, check.messageBody, "Continue", "Cancel");
                                if (continueCheckout)
                                {
                                    await Page.ShowActivityIndicator(async () => {
                                        Analytics.LogInfo("Modal_location_Saved","User saved location");
                                        Data.currentSelectedStore = store;
                                        ChooseStoreClicked();
                                    });
                                }
                            }
                            else
                            {
                                // Any other message is shown as an alert, and the store is not
                                // selected or saved.
                                await Page.ShowAlertAsync(check.messageHeader, check.messageBody);
                            }
                        }
                    };

                    stores.Children.Add(new StoreListViewItem(store, detailsTapped, savetapped));
                }
            }
            return container;
        }

        void DetailsClicked()
        {
            // The flag is set before the controller reads Data, so the detail view sees the
            // selection.
            Data.bStoreSelected = true;
            StoreLocatorController.ShowStoreDetail(Data);
        }

        async void ChooseStoreClicked()
        {
            // Callers set Data.currentSelectedStore first, so SaveAsFavorite saves the tapped
            // store.
            Data.bStoreSelected = true;
            await StoreLocatorController.SaveAsFavorite(Data, Page);
        }
    }
}
