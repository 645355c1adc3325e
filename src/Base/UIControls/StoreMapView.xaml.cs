/*
 * Shows stores as pins on a map and moves the map to cover them. The constructor stores its
 * inputs, then GetMap creates the map, sizes it and adds pins through UpdateStoreFilters, but only
 * when there are stores; CenterMapOnStores then picks the visible region either way.
 * UpdateStoreFilters can be called again later to rebuild the pins for a new filter set. Tapping a
 * pin's info window records that store in the shared StoreLocatorModel and asks the controller to
 * show its detail.
 */
using System;
using System.Linq;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreMapView : ContentView
    {
        /// <summary>
        /// Set once in the constructor; the pin rebuild and the centering both read this array, not
        /// the one passed to GetMap.
        /// </summary>
        CompanyStore[] Stores;
        StoreLocatorModel Data;

        /// <summary>
        /// Null until GetMap runs, which is why UpdateStoreFilters returns early without it.
        /// </summary>
        Map ActiveMap;
        double MapHeight; 

        public StoreMapView(StoreLocatorModel data, CompanyStore[] stores, string[] filters, double mapHeight)
        {
            InitializeComponent();
            Data = data;
            Stores = stores;
            MapHeight = mapHeight;

            Content = GetMap(stores, filters);
        }

        /// <summary>
        /// Modifies the map pin collection to match the selected list of query filters
        /// </summary>
        public void UpdateStoreFilters(string[] filters)
        {
            if (ActiveMap == null)
            {
                return;
            }

            // Every call rebuilds the pins from scratch, so repeated filter changes don't stack
            // duplicate pins.
            ActiveMap.Pins.Clear();
    
            foreach (var store in Stores)
            {
                // Null or empty filters show every store. Otherwise a store needs every filter,
                // with names compared as given and no lowercasing. A store with null vcFilters
                // passes all filters. A store without a latitude or longitude gets no pin, as it
                // is left out of the span too.
                if (store.fLatitude != null && store.fLongitude != null
                    && (filters == null || (filters.Length == 0) || filters.All(s => store.vcFilters == null || store.vcFilters.Contains(s))))
                {
                    var pin = new Pin
                    {
                        Position = new Position((double)store.fLatitude, (double)store.fLongitude),
                        Label = $"{store.nvcStoreName}    >",
                        Type = PinType.Place,
                    };

                    // Each handler captures its own loop store, so a tap selects the pin's store;
                    // currentSelectedStore is set before PinClicked marks the model as selected.
                    pin.InfoWindowClicked += (sender, args) =>
                    {
                        Data.currentSelectedStore = store;
                        PinClicked(store);
                    };

                    ActiveMap.Pins.Add(pin);
                }
            }
        }

        public StackLayout GetMap(CompanyStore[] stores, string[] filters)
        {
            var container = new StackLayout();

            ActiveMap = new Map();
            container.Children.Add(ActiveMap);

            // With no stores the map keeps its default size and gets no pins, but it is still
            // centered below.
            if (stores.Length > 0)
            {
                ActiveMap.HeightRequest = MapHeight;
                ActiveMap.WidthRequest = Screen.Width;
                UpdateStoreFilters(filters);
            }

            CenterMapOnStores();

            return container;
        }

        public void CenterMapOnStores()
        {
            MapSpan defaultMapSpan;

            if (Stores.Length > 0)
            {
                defaultMapSpan = GetMapSpanForStores(Stores);
            }
            else
            {
                // Without stores the map falls back to a fixed 30-mile radius around a set
                // position.
                defaultMapSpan = MapSpan.FromCenterAndRadius(
                        new Position(44.9458885192871, -90.3062057495117),
                        Distance.FromMiles(30)
                    );
            }

            ActiveMap.MoveToRegion(defaultMapSpan);
        }

        void PinClicked(CompanyStore store)
        {
            Data.bStoreSelected = true;
            StoreLocatorController.ShowStoreDetail(Data);
        }

        /// <summary>
        /// Centers on the midpoint of the latitude and longitude bounds and uses half the
        /// corner-to-corner distance as the radius; stores at latitudes 44 and 46 and longitudes
        /// -90 and -92 center on (45, -91).
        /// </summary>
        MapSpan GetMapSpanForStores(CompanyStore[] stores)
        {
            var minLat = stores.Where(x => x.fLatitude != null).Min(x => x.fLatitude).Value;
            var maxLat = stores.Where(x => x.fLatitude != null).Max(x => x.fLatitude).Value;

            var minLong = stores.Where(x => x.fLongitude != null).Min(x => x.fLongitude).Value;
            var maxLong = stores.Where(x => x.fLongitude != null).Max(x => x.fLongitude).Value;

            var latitude = (minLat + maxLat) / 2;
            var longitude = (minLong + maxLong) / 2;

            var distanceData = GetDistanceBetweenPoints(minLat, minLong, maxLat, maxLong);
            var radiusWithBuffer = distanceData.Miles / 2;

            // All stores at one point give a distance of 0, so the radius becomes 1 mile to keep a
            // usable span.
            if (radiusWithBuffer.CompareTo(0.0) <= 0)
            {
                radiusWithBuffer = 1;
            }

            // A zoom factor below 1 widens the span, leaving room around the outermost pins.
            return MapSpan.FromCenterAndRadius(
                new Position(latitude, longitude),
                Distance.FromMiles(radiusWithBuffer)
            ).WithZoom(.85);
        }

        /// <summary>
        /// Haversine great-circle distance: the degree differences are converted to radians, then c
        /// is the central angle and distance is radius times c; one degree of latitude at the same
        /// longitude gives about 111 km.
        /// </summary>
        Distance GetDistanceBetweenPoints(double lat1, double long1, double lat2, double long2)
        {
            var dLat = Math.PI / 180 * (lat2 - lat1);
            var dLong = Math.PI / 180 * (long2 - long1);

            lat1 = Math.PI / 180 * lat1;
            lat2 = Math.PI / 180 * lat2;

            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Pow(Math.Sin(dLong / 2), 2) * Math.Cos(lat1) * Math.Cos(lat2);
            var radius = 6371; // Earth's radius in kilometers
            var c = 2 * Math.Asin(Math.Sqrt(a));
            return Distance.FromKilometers(radius * c);
        }
    }
}
