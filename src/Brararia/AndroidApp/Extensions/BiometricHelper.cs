/*
 * Shows the system biometric prompt and reports whether biometrics can be used on this device.
 * ShowBiometricPrompt and IsSupported both require API 28 and both end in CanAuthenticate, which
 * asks the AndroidX BiometricManager. The prompt itself is the platform BiometricPrompt, bound to
 * a decrypt cipher from SecureStorage. Only a successful authentication reaches the caller's
 * action; failed attempts, help messages and the cancel button are only logged.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Hardware.Biometrics;
using Android.OS;
using Android.Runtime;
using Brararia.AndroidApp.Helper;
using Brararia.AppTranslation;
using EldeNo;
using AndroidX.Biometric;
using Java.Lang;
using Javax.Crypto;
using System;

namespace Brararia.AndroidApp.Extensions
{
    public class BiometricHelper
    {
        public void ShowBiometricPrompt( Action success)
        {
            // Below API 28 the call returns without showing anything or calling success.
            if(AndroidHelper.SdkLevel < (int)BuildVersionCodes.P) return;

            var context = Application.Context;

            if (!this.CanAuthenticate(context))
            {
                DebugUtil.LogError("BiometricHelper->ShowBiometricPrompt, CanAuthenticate returned false");
                return;
            }

            // The title and cancel label come from the static translations, and the cancel
            // listener runs on the main executor.
            var dialog = new Android.Hardware.Biometrics.BiometricPrompt.Builder(context)
                .SetTitle(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.LOGIN))
                .SetNegativeButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.CANCEL), context.MainExecutor, new CancelSheetActions())
                .Build();

            // The CryptoObject wraps a cipher from GetCipher without an IV, so it is built on the
            // same Keystore key that SecureStorage uses.
            dialog.Authenticate(new Android.Hardware.Biometrics.BiometricPrompt.CryptoObject(SecureStorage.GetCipher(CipherMode.DecryptMode)),
                                new Android.OS.CancellationSignal(),
                                context.MainExecutor,
                                this.GetAuthenticationCallback(success));
        }

        private Android.Hardware.Biometrics.BiometricPrompt.AuthenticationCallback GetAuthenticationCallback(Action success)
        {
            // All three actions are set here because the callback class invokes them without null
            // checks. Only Success reaches the caller, and a null success is tolerated.
            return new BiometricAuthenticationCallback()
            {
                Success = new Action<Android.Hardware.Biometrics.BiometricPrompt.AuthenticationResult> ((Android.Hardware.Biometrics.BiometricPrompt.AuthenticationResult result) => success?.Invoke()),
                Failed = new Action(() => DebugUtil.LogError("BiometricAuthenticationCallback, faild")),
                Help = new Action<BiometricAcquiredStatus, ICharSequence> ((BiometricAcquiredStatus helpCode, ICharSequence helpString) => DebugUtil.LogError("BiometricAuthenticationCallback, help")),
            };
        }

        /// <summary>
        /// Each read runs the device checks again. Any exception is logged and the result is false.
        /// </summary>
        public bool IsSupported
        {
            get
            {
                try
                {
                    if (AndroidHelper.SdkLevel < (int)BuildVersionCodes.P) return false;

                    var pm = Application.Context.PackageManager;

                    // A device without the fingerprint feature counts as unsupported, and a
                    // missing PackageManager is treated the same way.
                    if (!(pm?.HasSystemFeature(Android.Content.PM.PackageManager.FeatureFingerprint) ?? false))
                        return false;

                    var context = Application.Context;

                    // Either permission suffices; the check fails only when neither UseBiometric
                    // nor UseFingerprint is granted.
                    if (context.CheckCallingOrSelfPermission(Manifest.Permission.UseBiometric) != Android.Content.PM.Permission.Granted &&
                        context.CheckCallingOrSelfPermission(Manifest.Permission.UseFingerprint) != Android.Content.PM.Permission.Granted)
                        return false;

                    return this.CanAuthenticate(context);
                }
                catch (System.Exception ex)
                {
                    DebugUtil.LogError("BiometricHelper->IsSupported, exception:" + ex.Message + ", stack:" + ex.StackTrace);
                }

                return false;
            }
        }

        private bool CanAuthenticate(Context context)
        {
            // If From returns null, the result is null, which falls to the default case.
            var result = AndroidX.Biometric.BiometricManager.From(context)?.CanAuthenticate();
            // Only BiometricSuccess gives true; every other code, listed or not, gives false.
            switch (result)
            {
                case AndroidX.Biometric.BiometricManager.BiometricErrorNoHardware:
                    DebugUtil.LogError("BiometricHelper->IsSupported, NoSensor");
                    return false;
                case AndroidX.Biometric.BiometricManager.BiometricErrorHwUnavailable:
                    DebugUtil.LogError("BiometricHelper->IsSupported, BiometricErrorHwUnavailable");
                    return false;
                case AndroidX.Biometric.BiometricManager.BiometricErrorNoneEnrolled:
                    DebugUtil.LogError("BiometricHelper->IsSupported, BiometricErrorNoneEnrolled");
                    return false;
                case AndroidX.Biometric.BiometricManager.BiometricSuccess:
                    DebugUtil.LogError("BiometricHelper->IsSupported, BiometricSuccess");
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adapts the platform callback to three delegates, calling the base method before each
        /// one.
        /// </summary>
        private class BiometricAuthenticationCallback : Android.Hardware.Biometrics.BiometricPrompt.AuthenticationCallback
        {
            public Action<Android.Hardware.Biometrics.BiometricPrompt.AuthenticationResult> Success;
            public Action Failed;
            public Action<BiometricAcquiredStatus, ICharSequence> Help;

            public override void OnAuthenticationSucceeded(Android.Hardware.Biometrics.BiometricPrompt.AuthenticationResult result)
            {
                base.OnAuthenticationSucceeded(result);
                this.Success(result);
            }

            public override void OnAuthenticationFailed()
            {
                base.OnAuthenticationFailed();
                this.Failed();
            }

            public override void OnAuthenticationHelp([GeneratedEnum] BiometricAcquiredStatus helpCode, ICharSequence helpString)
            {
                base.OnAuthenticationHelp(helpCode, helpString);
                this.Help(helpCode, helpString);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so the instance can be handed to Java as a click listener.
        /// </summary>
        private class CancelSheetActions : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            public void OnClick(IDialogInterface dialog, int which)
            {
                DebugUtil.Log("BiometricHelper, cancel pressed");
            }
        }
    }
}
