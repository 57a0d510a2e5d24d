// Stand-in for Plugin.Fingerprint (no registry serves it here): the members MyNoteBook calls. The
// sensor is the stand-in device's: it sets Sensor (the device's `finger ok|fail|off` command).
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public enum SensorState { Off, Ok, Fail }

    public static class CrossFingerprint
    {
        /// <summary>What the device's fingerprint sensor answers.</summary>
        public static SensorState Sensor { get; set; } = SensorState.Off;

        public static IFingerprint Current { get; } = new DeviceFingerprint();

        class DeviceFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
                => Task.FromResult(Sensor != SensorState.Off);

            /// <summary>
            /// Answers at once from Sensor, where the plugin shows the system fingerprint prompt
            /// and waits for the user.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
                => Task.FromResult(new FingerprintAuthenticationResult(Sensor == SensorState.Ok));
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }

    public class AuthenticationRequestConfiguration
    {
        /// <summary>
        /// Title and reason are dropped; the plugin keeps them.
        /// </summary>
        public AuthenticationRequestConfiguration(string title, string reason) { }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResult(bool authenticated) { Authenticated = authenticated; }
        public bool Authenticated { get; }
    }
}
