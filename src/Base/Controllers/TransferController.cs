/*
 * Runs a step-by-step transfer flow over one shared TransferModel: GetNextPage checks the model's
 * completion flags and fields in a fixed order and returns the page for the first unfinished step.
 * BackBtnClicked moves backward by changing those flags and asking GetNextPage again rather than
 * naming a target page. InsertOrGetContactId creates or updates the contact through the web API
 * and caches its id in SessionSettings. TakeTransferPhoto captures a camera image as bytes once
 * camera and storage permissions are granted.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using TorvaNia.RxWebApi.Mockup;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers {
    public class TransferController : IAppProcessController {

        /// <summary>
        /// The process argument is ignored; the flow always restarts from a default model.
        /// </summary>
        public async Task<Page> GetNextPage(AppProcess process) {
            return await Task.FromResult(GetNextPage());
        }

        /// <summary>
        /// A true flag is not enough: the data that step produces must also exist, and a missing
        /// piece resets the flag. For example, IsFinishedPatientInfo true with ImageTransfer null
        /// clears the flag and returns the patient info page. Check order sets step order.
        /// </summary>
        public static ContentPage GetNextPage(TransferModel data = null) {
            data = data ?? TransferModel.GetDefault();

            if (!data.IsFinishedPatientInfo || data.ImageTransfer == null) {
                data.IsFinishedPatientInfo = false;
                return new TransferPatientInfo(data);
            } else if (!data.IsFinishedOldPharmacyInfo
                || string.IsNullOrEmpty(data.ImageTransfer.vcStorePhone)
                || string.IsNullOrEmpty(data.ImageTransfer.vcOriginatingRxNumber)) {
                data.IsFinishedOldPharmacyInfo = false;
                return new TransferOldPharmacyInfo(data);
            } else if (!data.IsFinishedSelectStore || data.SelectedStore == null) {
                // The store step is handed to StoreLocatorController along with the process and
                // this model.
                var m = new StoreLocatorModel();
                m.Process = MainProcesses.Transfer;
                m.ProcessModel = data;
                return StoreLocatorController.ShowStoreSearch(m);
            } else if (!data.IsSubmitted) {
                return new TransferInfoReview(data);
            } else {
                return new TransferSubmitted(data, "");
            }
        }

        /// <summary>
        /// Each case resets flags so that GetNextPage lands on the previous step. OldPharmacyInfo
        /// clears both early flags and returns to patient info. StoreSearch and Review both clear
        /// the old pharmacy flag, so with patient info finished they reopen the old pharmacy page.
        /// PhotoReview changes nothing and re-derives the current step.
        /// </summary>
        public static async Task BackBtnClicked(TransferPages currentPage, TransferModel data) {
            switch (currentPage) {
                case TransferPages.PatientInfo:
                    NavController.GoHome();
                    break;
                case TransferPages.OldPharmacyInfo:
                    data.IsFinishedPatientInfo = data.IsFinishedOldPharmacyInfo = false;
                    NavController.SwitchPage(GetNextPage(data), false, 1);
                    break;
                case TransferPages.PhotoReview:
                    NavController.SwitchPage(GetNextPage(data), false, 1);
                    break;
                case TransferPages.StoreSearch:
                    data.IsFinishedOldPharmacyInfo = false;
                    NavController.SwitchPage(GetNextPage(data), false, 1);
                    break;
                case TransferPages.Review:
                    data.IsFinishedSelectStore = true;
                    data.IsFinishedOldPharmacyInfo = false;
                    NavController.SwitchPage(GetNextPage(data), false, 1);
                    break;
                case TransferPages.Submitted:
                default:
                    NavController.GoHome();
                    break;
            }

            // No real asynchronous work happens here; this only completes the returned task.
            await Task.FromResult(false);
        }

        /// <summary>
        /// Returns either the contact id or the API's error message in the same string. With no
        /// cached id, it submits and caches the new id. A cached id that parses as a Guid is
        /// updated and returned unchanged. A cached id that doesn't parse is replaced by a fresh
        /// submit. On error the cache is left as it was.
        /// </summary>
        public static async Task<string> InsertOrGetContactId(TransferModel data) {
            // Falls back to the mockup API when no IWebApi is registered.
            var api = DependencyService.Get<TorvaNia.RxWebApi.IWebApi>() ?? new TorvaNia.RxWebApi.Mockup.WebApiMockup();
            if (string.IsNullOrEmpty(SessionSettings.ContactId)) {
                var response = await api.Contact.SubmitRefillContactInfo(data.Contact);
                if (response.error) {
                    return response.errorMessage;
                }
                SessionSettings.ContactId = response.data;
                return response.data;
            } else {

                if (Guid.TryParse(SessionSettings.ContactId, out Guid ids)) {
                    var response = await api.Contact.UpdateRefillContactInfo(data.Contact, ids);
                    if (response.error) {
                        return response.errorMessage;
                    }

                    return SessionSettings.ContactId;
                } else {

                    var response = await api.Contact.SubmitRefillContactInfo(data.Contact);
                    if (response.error) {
                        return response.errorMessage;
                    }

                    SessionSettings.ContactId = response.data;

                    return response.data;

                }

            }
        }


        public static async Task<byte[]> TakeTransferPhoto() {
            var mediaOptions = new StoreCameraMediaOptions {
                Directory = "Receipts",
                Name = $"RxLabel{DateTime.UtcNow:yyyyMMddHHmmss}.jpg",
                PhotoSize = PhotoSize.Medium
            };


            GC.Collect();
            try {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                // Both permissions are requested together, and only if either is missing. The
                // results then replace the checked statuses.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted) {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                if (await CrossMedia.Current.Initialize()) {
                    // The photo is taken only if media initializes and both permissions are
                    // granted. Otherwise control falls through to the empty result.
                    if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted) {


                        var file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);


                        if (file != null) {
                            using (file)
                            using (var stream = file.GetStream()) {
                                // The buffer is sized from the stream length, and the MemoryStream
                                // writes straight into that fixed array.
                                var bytes = new byte[stream.Length];
                                await stream.CopyToAsync(new System.IO.MemoryStream(bytes));

                                return bytes;
                            }
                        }


                    }
                }
            } catch (OperationCanceledException oce) {
                System.Console.Write("Operation canceled error:\n" + oce.StackTrace);
            } catch (Exception e) {
                System.Console.WriteLine("Take photo error:" + e.Message);
            }

            // An empty array means no photo: permission denied, camera cancelled (null file), or
            // an exception was caught.
            return new byte[] { };
        }
    }
}
