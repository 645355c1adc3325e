// Stands in for Plugin.Fingerprint (not served here): the phone's fingerprint sensor. The
// prompt goes to PackagesStandIn.DeviceActions.FingerprintPrompt, which the device stand-in
// shows on its screen ("Touch sensor" / "Cancel"). Only the members the app calls.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using PackagesStandIn;

namespace Plugin.Fingerprint.Abstractions
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<AuthenticationType> GetAuthenticationTypeAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static readonly SensorFingerprint current = new SensorFingerprint();

        public static IFingerprint Current => current;

        class SensorFingerprint : IFingerprint
        {
            /// <summary>
            /// The argument is ignored here, whereas the plugin on a phone also counts a PIN or
            /// pattern as available when it is true.
            /// </summary>
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) =>
                Task.FromResult(DeviceSettings.FingerprintAvailable);

            public Task<AuthenticationType> GetAuthenticationTypeAsync() =>
                Task.FromResult(DeviceSettings.FingerprintAvailable ? AuthenticationType.Fingerprint : AuthenticationType.None);

            public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
            {
                if (!DeviceSettings.FingerprintAvailable || DeviceActions.FingerprintPrompt == null)
                    return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable };
                var text = authRequestConfig?.Reason;
                if (!string.IsNullOrEmpty(authRequestConfig?.Title))
                    text = string.IsNullOrEmpty(text) ? authRequestConfig.Title : authRequestConfig.Title + ": " + text;
                // The cancellation token is never used and the only outcomes are Succeeded or
                // Canceled; the plugin on a phone dismisses the prompt on cancellation and can
                // also report Failed or TooManyAttempts.
                var touched = await DeviceActions.FingerprintPrompt(text ?? "");
                return new FingerprintAuthenticationResult
                {
                    Status = touched ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Canceled
                };
            }
        }
    }
}
