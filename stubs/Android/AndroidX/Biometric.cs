// Stand-in for AndroidX.Biometric as the app calls it; the device stand-in program sets what the sensor reports.
using Android.Content;

namespace AndroidX.Biometric
{
    public class BiometricManager
    {
        public const int BiometricSuccess = 0;
        public const int BiometricErrorHwUnavailable = 1;
        public const int BiometricErrorNoneEnrolled = 11;
        public const int BiometricErrorNoHardware = 12;

        /// <summary>Hook for the device program: the answer of CanAuthenticate (one of the constants above).</summary>
        public static int Status = BiometricSuccess;

        public static BiometricManager From(Context context) => new BiometricManager();

        public int CanAuthenticate() => Status;
    }
}
