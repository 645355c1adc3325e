// Stands in for the web API's Store controller: store search by zip or position, a store by id,
// pickup times from the store's hours, store notices, and (forward/reverse) geocoding over the
// known zip positions and store cities of seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TorvaNia.Server
{
    public sealed partial class ServerState
    {
        void RegisterStore()
        {
            Route("Store/GetStores", c => StoresNear(c.Get("fLatitude"), c.Get("fLongitude")));
            Route("Store/GetStoresByZip", GetStoresByZip);
            Route("Store/GetStore", GetStore);
            Route("Store/GetStoreByID", GetStore);
            Route("Store/GetStorePickupTimes", GetStorePickupTimes);
            Route("Store/GetForwardGeocode", GetForwardGeocode);
            Route("Store/GetReverseGeocode", GetReverseGeocode);
            Route("Store/GetStoreMessages", GetStoreMessage);
            Route("Store/GetStoreMessagesByID", GetStoreMessage);
        }

        /// <summary>Stores within StoreRadiusMiles of the position, nearest first, with fDistance.</summary>
        JArray StoresNear(JToken lat, JToken lng)
        {
            double? la = Data.ToDouble(lat), lo = Data.ToDouble(lng);
            if (la == null || lo == null || (la == 0 && lo == 0))
            {
                throw new ApiError(-1, "A position is required to find stores.");
            }
            return Sorted(Stores, la.Value, lo.Value, StoreRadiusMiles);
        }

        JArray Sorted(IEnumerable<JObject> stores, double lat, double lng, double radius)
        {
            var list = new List<(double miles, JObject store)>();
            foreach (var s in stores)
            {
                double? sl = Data.ToDouble(s["fLatitude"]), so = Data.ToDouble(s["fLongitude"]);
                if (sl == null || so == null) continue;
                double miles = Math.Round(Miles(lat, lng, sl.Value, so.Value), 1);
                if (miles <= radius) list.Add((miles, s));
            }
            var result = new JArray();
            foreach (var (miles, s) in list.OrderBy(x => x.miles))
            {
                var pub = Data.Public(s);
                pub["fDistance"] = miles;
                result.Add(pub);
            }
            return result;
        }

        /// <summary>Stores in the zip itself; else those near the zip's known position; else none.</summary>
        object GetStoresByZip(Call c)
        {
            string zip = Data.Digits(c.Str("vcZIPCode"));
            if (zip.Length >= 5) zip = zip.Substring(0, 5);
            if (zip.Length != 5)
            {
                throw new ApiError(-1, "Please enter a valid 5-digit ZIP code.");
            }
            var inZip = Stores.Where(s => Data.S(s, "vcZip")?.StartsWith(zip) == true).ToList();
            if (Zips.TryGetValue(zip, out var pos))
            {
                return inZip.Count > 0 ? Sorted(inZip, pos[0], pos[1], double.MaxValue) : Sorted(Stores, pos[0], pos[1], StoreRadiusMiles);
            }
            return new JArray(inZip.Select(s => { var p = Data.Public(s); p["fDistance"] = 0; return p; }));
        }

        object GetStore(Call c)
        {
            var store = FindStore(c.Int("iStoreID"));
            if (store == null)
            {
                throw new ApiError(-1, "Store not found.");
            }
            return Data.Public(store);
        }

        /// <summary>A notice for the store (e.g. a closure) or null for none.</summary>
        object GetStoreMessage(Call c)
        {
            var store = FindStore(c.Int("iStoreID"));
            if (store == null)
            {
                throw new ApiError(-1, "Store not found.");
            }
            var msg = store["_message"];
            return msg == null || msg.Type == JTokenType.Null ? null : msg.DeepClone();
        }

        /// <summary>Pickup slots for the next days from the store's hours ("_hours": day → [open, close]),
        /// no earlier than the lead time from now; slot length "_pickupSlotMinutes".</summary>
        object GetStorePickupTimes(Call c)
        {
            var store = FindStore(c.Int("iStoreID"));
            if (store == null)
            {
                throw new ApiError(-1, "Store not found.");
            }
            var hours = store["_hours"] as JObject;
            if (hours == null)
            {
                throw new ApiError(-1, "This store does not offer pickup times.");
            }
            int lead = Data.ToInt(store["_pickupLeadMinutes"]), slot = Math.Max(15, Data.ToInt(store["_pickupSlotMinutes"]));
            int days = Math.Max(1, Data.ToInt(store["_pickupDays"]));
            bool utc = c.Bool("bSendUTC");
            DateTime now = DateTime.Now, earliest = now.AddMinutes(lead);
            var times = new JArray();
            for (int d = 0; d < days || (times.Count == 0 && d < days + 7); d++)
            {
                DateTime day = now.Date.AddDays(d);
                var span = hours[day.DayOfWeek.ToString().Substring(0, 3)] as JArray;
                if (span == null || span.Count < 2) continue;
                DateTime open = day + TimeSpan.Parse((string)span[0], CultureInfo.InvariantCulture);
                DateTime close = day + TimeSpan.Parse((string)span[1], CultureInfo.InvariantCulture);
                for (DateTime t = open; t <= close; t = t.AddMinutes(slot))
                {
                    if (t >= earliest) times.Add((utc ? t.ToUniversalTime() : t).ToString("yyyy-MM-ddTHH:mm:ss"));
                }
            }
            return new JObject { ["iStoreID"] = store["iStoreID"], ["PickupTimes"] = times };
        }

        object GetForwardGeocode(Call c)
        {
            string address = c.Str("vcAddress") ?? "";
            var zip = System.Text.RegularExpressions.Regex.Match(address, @"\b\d{5}\b").Value;
            if (zip.Length == 5 && Zips.TryGetValue(zip, out var pos))
            {
                return new JObject { ["lat"] = pos[0], ["lng"] = pos[1] };
            }
            var store = Stores.FirstOrDefault(s => Data.S(s, "nvcCity") is string city && address.IndexOf(city, StringComparison.OrdinalIgnoreCase) >= 0);
            if (store != null)
            {
                return new JObject { ["lat"] = store["fLatitude"], ["lng"] = store["fLongitude"] };
            }
            throw new ApiError(-1, "Invalid address!");
        }

        /// <summary>The nearest known zip code to the position (within 25 miles).</summary>
        object GetReverseGeocode(Call c)
        {
            double? lat = Data.ToDouble(c.Get("lat") ?? c.Get("fLatitude")), lng = Data.ToDouble(c.Get("lng") ?? c.Get("fLongitude"));
            var best = lat == null || lng == null ? null : Zips.Select(z => new { z.Key, Miles = Miles(lat.Value, lng.Value, z.Value[0], z.Value[1]) })
                .Where(z => z.Miles <= 25).OrderBy(z => z.Miles).FirstOrDefault();
            if (best == null)
            {
                throw new ApiError(-1, "No address is known for this position.");
            }
            return best.Key;
        }
    }
}
