// Stands in for the web API's Contact and Refill controllers: refill contacts (X-ContactId),
// Rx number parsing, refill validation against the stores' prescriptions, refill batches with push
// tokens, submission per Rx, MedSync leads, and prescription transfers (with the label image).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TorvaNia.Server
{
    public sealed partial class ServerState
    {
        int nextBatchID = 1001, nextTransferID = 5001;

        void RegisterRefill()
        {
            Route("Contact/SubmitRefillContactInfo", SubmitContact);
            Route("Contact/UpdateRefillContactInfo", c => { UpdateContact(RequireContact(c), c.Body); return ""; });
            Route("Contact/GetRefillContactInfo", c => Data.Public(RequireContact(c)));
            Route("Contact/UpdateRefillContactSettings", c => { RequireContact(c)["_settings"] = c.Body?.DeepClone(); return ""; });
            Route("Contact/SetAppVersion", c => { RequireContact(c)["_appVersion"] = c.Body?.DeepClone(); return ""; });
            Route("Refill/SubmitRefillContactName", c => { UpdateContact(RequireContact(c), c.Body); return ""; });
            Route("Refill/ParseBarcode", c => ParseRx(c.Str("vcRefillNumber")).rxNum);
            Route("Refill/PrevalidateRefill", PrevalidateRefill);
            Route("Refill/ValidateRefill", ValidateRefill);
            Route("Refill/ValidateRefillNew", ValidateRefill);
            Route("Refill/InsertPushTokens", InsertPushTokens);
            Route("Refill/SubmitRefill", SubmitRefill);
            Route("Refill/MedSyncPostLead", MedSyncPostLead);
            Route("Refill/PrevalidateTransfer", c => { CheckTransfer(c); return ""; });
            Route("Refill/SubmitTransfer", SubmitTransfer);
            Route("Refill/SubmitTransferWithImage", SubmitTransfer);
        }

        // ---- contacts ----

        object SubmitContact(Call c)
        {
            if (string.IsNullOrWhiteSpace(c.Str("nvcLastName")))
            {
                throw new ApiError(-1, "A last name is required.");
            }
            var id = Guid.NewGuid();
            var contact = new JObject { ["idContact"] = id.ToString() };
            UpdateContact(contact, c.Body);
            Contacts[id] = contact;
            return id.ToString();
        }

        JObject RequireContact(Call c)
        {
            if (c.ContactId == null || !Contacts.TryGetValue(c.ContactId.Value, out var contact))
            {
                throw new ApiError(-1, "Your contact information was not found. Please enter it again.");
            }
            return contact;
        }

        static void UpdateContact(JObject contact, JObject body)
        {
            foreach (var p in body?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                contact[p.Name] = p.Value.DeepClone();
            }
            contact["_updated"] = DateTime.Now.ToString("s");
        }

        // ---- Rx numbers ----

        /// <summary>Normalises a typed Rx number (7 digits; spaces, dashes and an "RX" prefix are
        /// dropped) or a label barcode (4-digit store number + 7-digit Rx number) and finds it among
        /// the stores' prescriptions; a barcode must match its store.</summary>
        (string rxNum, JObject patient, JObject rx) ParseRx(string text)
        {
            string digits = Data.Digits(text);
            int store = 0;
            if (digits.Length == 11)
            {
                store = int.Parse(digits.Substring(0, 4));
                digits = digits.Substring(4);
            }
            if (digits.Length != 7 || (text ?? "").Any(ch => char.IsLetter(ch) && char.ToUpperInvariant(ch) != 'R' && char.ToUpperInvariant(ch) != 'X'))
            {
                throw new ApiError(-1, $"\"{text}\" is not a valid Rx number. Rx numbers have 7 digits.");
            }
            var (patient, rx) = FindRx(digits);
            if (rx == null || (store != 0 && Data.ToInt(rx["iStoreID"]) != store))
            {
                throw new ApiError(-1, $"Rx number {digits} was not found. Please check the number on your prescription label.");
            }
            return (digits, patient, rx);
        }

        (JObject patient, JObject rx) FindRx(string rxNum)
        {
            foreach (var p in Patients)
            {
                var rx = p["_prescriptions"]?.Children<JObject>().FirstOrDefault(r => Data.S(r, "rxNum") == rxNum);
                if (rx != null) return (p, rx);
            }
            return (null, null);
        }

        /// <summary>Why the prescription cannot be refilled now, or null when it can.</summary>
        static string RefillProblem(JObject rx)
        {
            if (Data.ToInt(rx["isInProgress"]) == 1) return "This prescription is already being filled.";
            if (Data.ToInt(rx["isReadyAndWaiting"]) == 1) return "This prescription is ready for pickup.";
            if (DateTime.TryParse(Data.S(rx, "expires"), out var exp) && exp < DateTime.Now) return "This prescription has expired. Please contact your prescriber.";
            if (Data.ToInt(rx["refillsRemaining"]) <= 0) return "No refills remain on this prescription. We will contact your prescriber.";
            if (Data.ToInt(rx["isRefillable"]) != 1) return "This prescription cannot be refilled. Please call the pharmacy.";
            return null;
        }

        object PrevalidateRefill(Call c)
        {
            RequireContact(c);
            var store = FindStore(c.Int("iStoreID"));
            if (store == null)
            {
                throw new ApiError(-1, "Please choose a pickup store.");
            }
            return Data.Public(store);
        }

        /// <summary>Checks each Rx against the stores' prescriptions and the contact's name (or the
        /// patient token), makes a batch, and flags an internal transfer when a refillable Rx was
        /// filled at another store than the pickup store (that batch is submitted at once).</summary>
        object ValidateRefill(Call c)
        {
            var contact = RequireContact(c);
            int source = c.Int("iSourceStoreID"), target = c.Int("iTargetStoreID");
            if (target == 0) target = source;
            if (FindStore(source) == null || FindStore(target) == null)
            {
                throw new ApiError(-1, "Please choose a pickup store.");
            }
            var numbers = c.Get("RxNumbers") as JArray;
            if (numbers == null || numbers.Count == 0)
            {
                throw new ApiError(-1, "Please enter at least one Rx number.");
            }
            Guid patientToken = c.Guid("idPatientToken");
            var batch = new Batch { iBatchID = nextBatchID++, ContactId = c.ContactId.Value, idPatientToken = patientToken, iSourceStoreID = source, iTargetStoreID = target };
            bool otherStore = false;
            var problems = new List<string>();
            foreach (JObject item in numbers.Children<JObject>())
            {
                var set = (JObject)item.DeepClone();
                set["iKeyID"] = batch.RxSet.Count + 1;
                string problem;
                JObject rx = null;
                try
                {
                    var found = ParseRx(Data.S(item, "vcRefillNumber"));
                    set["vcRefillNumber"] = found.rxNum;
                    rx = found.rx;
                    bool owner = patientToken != Guid.Empty
                        ? Data.S(found.patient, "idPatientToken") == patientToken.ToString()
                        : Data.SameText(Data.S(found.patient, "vcLastName"), Data.S(contact, "nvcLastName"));
                    problem = owner ? RefillProblem(rx) : "This Rx number does not match the patient's name. Please check the name and number.";
                }
                catch (ApiError e)
                {
                    problem = e.Message;
                }
                set["iIsRefillable"] = problem == null ? 1 : 0;
                set["vcRXInfoMessage"] = problem;
                set["vcRXInfoDetail"] = problem == null ? null : "Please call the pharmacy if you need help with this prescription.";
                if (problem == null && Data.ToInt(rx["iStoreID"]) != target) otherStore = true;
                if (problem != null) problems.Add($"Rx {set["vcRefillNumber"]}: {problem}");
                batch.RxSet.Add(set);
            }
            Refills.Add(batch);
            string message = null;
            if (otherStore)
            {
                batch.bIsInternalTransfer = true;
                Submit(batch, null);
                if (problems.Count > 0) message = "The refills we could accept were submitted to the requested pickup store. " + string.Join(" ", problems);
            }
            return new Reply
            {
                Data = new JObject { ["iBatchID"] = batch.iBatchID, ["bIsInternalTransfer"] = batch.bIsInternalTransfer, ["RxSet"] = batch.RxSet.DeepClone() },
                ErrorMessage = message,
            };
        }

        Batch RequireBatch(Call c, int id)
        {
            var batch = Refills.FirstOrDefault(b => b.iBatchID == id);
            if (batch == null || (c.ContactId != null && batch.ContactId != c.ContactId))
            {
                throw new ApiError(-1, "This refill request was not found. Please start again.");
            }
            return batch;
        }

        object InsertPushTokens(Call c)
        {
            RequireContact(c);
            var batch = RequireBatch(c, c.Int("iBatchID"));
            foreach (var t in (c.Get("PushTokens") as JArray ?? new JArray()).Children<JObject>())
            {
                if (string.IsNullOrEmpty(Data.S(t, "vcToken"))) continue;
                batch.PushTokens.Add(t.DeepClone());
            }
            return batch.PushTokens.Count;
        }

        /// <summary>Submits the batch: each refillable Rx goes in progress at the pickup store (one
        /// refill used); answers per Rx, and offers MedSync when the patient has two or more
        /// prescriptions with refills left.</summary>
        object SubmitRefill(Call c)
        {
            RequireContact(c);
            var batch = RequireBatch(c, c.Int("iBatchID"));
            if (batch.Submitted)
            {
                throw new ApiError(-1, "This refill request was already submitted.");
            }
            foreach (var sent in (c.Get("RxNumbers") as JArray ?? new JArray()).Children<JObject>())
            {
                var mine = batch.RxSet.Children<JObject>().FirstOrDefault(r => Data.S(r, "vcRefillNumber") == Data.S(sent, "vcRefillNumber"));
                if (mine != null) mine["iAutoRefillRequested"] = Data.ToInt(sent["iAutoRefillRequested"]);
            }
            Submit(batch, c.Str("dtRefillDate"));
            return batch.Result;
        }

        void Submit(Batch batch, string refillDate)
        {
            batch.Submitted = true;
            batch.dtRefillDate = refillDate;
            DateTime.TryParse(refillDate, out var when);
            var store = FindStore(batch.iTargetStoreID);
            var results = new JArray();
            var patients = new HashSet<JObject>();
            foreach (JObject set in batch.RxSet.Children<JObject>())
            {
                var r = (JObject)set.DeepClone();
                var (patient, rx) = FindRx(Data.S(set, "vcRefillNumber"));
                if (Data.ToInt(set["iIsRefillable"]) == 1 && rx != null)
                {
                    rx["isRefillable"] = 0;
                    rx["isInProgress"] = 1;
                    rx["refillsRemaining"] = Data.ToInt(rx["refillsRemaining"]) - 1;
                    rx["iStoreID"] = batch.iTargetStoreID;
                    if (Data.ToInt(set["iAutoRefillRequested"]) == 1) rx["isAutofill"] = 1;
                    patients.Add(patient);
                    r["vcRXRefillMessage"] = "Refill request submitted.";
                    r["vcRXRefillDetail"] = $"Your refill of {rx["drugName"]} will be ready at {store?["nvcStoreName"]}, {store?["nvcAddress1"]}"
                        + (when > DateTime.Now ? $" on {when:ddd MMM d} at {when:h:mm tt}." : " soon. We will notify you when it is ready.");
                }
                else
                {
                    r["iIsRefillable"] = 0;
                    r["vcRXInfoMessage"] = Data.S(set, "vcRXInfoMessage") ?? "This prescription could not be refilled.";
                }
                results.Add(r);
            }
            bool medSync = patients.Any(p => p["_prescriptions"].Children<JObject>().Count(x => Data.ToInt(x["refillsRemaining"]) > 0) >= 2);
            batch.Result = new JObject
            {
                ["Settings"] = new JArray(new JObject { ["vcKeyName"] = "medsync", ["bIntValue"] = medSync ? 1 : 0 }),
                ["RXResults"] = results,
            };
        }

        object MedSyncPostLead(Call c)
        {
            var batch = Refills.FirstOrDefault(b => b.iBatchID == c.Int("iRequestBatchID"));
            if (batch == null || !batch.Submitted)
            {
                throw new ApiError(-1, "This refill request was not found.");
            }
            if (batch.MedSyncLead)
            {
                return new Reply { Data = batch.iBatchID, ErrorMessage = "We already have your medication synchronization request. A pharmacist will contact you." };
            }
            batch.MedSyncLead = true;
            return batch.iBatchID;
        }

        // ---- transfers ----

        JObject CheckTransfer(Call c)
        {
            var contact = RequireContact(c);
            if (c.Body == null)
            {
                throw new ApiError(-1, "The transfer request is empty.");
            }
            var missing = new List<string>();
            if (string.IsNullOrWhiteSpace(c.Str("nvcFirstname") ?? Data.S(contact, "nvcFirstName"))) missing.Add("first name");
            if (string.IsNullOrWhiteSpace(c.Str("nvcLastname") ?? Data.S(contact, "nvcLastName"))) missing.Add("last name");
            if (Data.Digits(c.Str("vcPatientPhone")).Length != 10) missing.Add("your phone number");
            if (Data.Digits(c.Str("vcStorePhone")).Length != 10) missing.Add("the pharmacy's phone number");
            if (string.IsNullOrWhiteSpace(c.Str("vcOriginatingRxNumber"))) missing.Add("the Rx number");
            if (!DateTime.TryParse(c.Str("dtDateOfBirth"), out var dob) || dob.Year < 1900 || dob > DateTime.Now) missing.Add("a valid date of birth");
            if (missing.Count > 0)
            {
                throw new ApiError(-1, "Please provide " + string.Join(", ", missing) + ".");
            }
            if (FindStore(c.Int("iStoreID")) == null)
            {
                throw new ApiError(-1, "Please choose the store that will receive the transfer.");
            }
            return contact;
        }

        object SubmitTransfer(Call c)
        {
            var contact = CheckTransfer(c);
            var t = (JObject)c.Body.DeepClone();
            string image = Data.S(t, "bTransferImage");
            byte[] bytes;
            try
            {
                bytes = string.IsNullOrEmpty(image) ? new byte[0] : Convert.FromBase64String(image);
            }
            catch (FormatException)
            {
                throw new ApiError(-1, "The label image could not be read. Please retake the photo.");
            }
            string id = "T" + nextTransferID++;
            t["_id"] = id;
            t["_contactId"] = c.ContactId.ToString();
            t["_received"] = DateTime.Now.ToString("s");
            t["_imageBytes"] = bytes.Length;
            Transfers.Add(t);
            return id;
        }
    }
}
