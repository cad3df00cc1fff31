/*
 * Stores strings encrypted in the app's default shared preferences, each under a lower-cased
 * "account_serviceName" key. EncryptString seals a value with AES-GCM using a key held in the
 * Android Keystore, which GetEncryptionKey loads or creates once per process through the Lazy
 * field. Reading reverses this: ValueForKey checks that the key exists and reads the Base64
 * string, and DecryptString splits off the IV before decrypting.
 */
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Preferences;
using Android.Security.Keystore;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Brararia.AndroidApp.Helper;
using EldeNo;

namespace Brararia.AndroidApp.Extensions
{
    internal static class SecureStorage
    {
        /// <summary>
        /// The key is fetched on the first GetCipher call, not when the class loads, and is reused
        /// afterwards.
        /// </summary>
        private static readonly Lazy<IKey> EncryptionKey = new Lazy<IKey>(GetEncryptionKey);
        private const string KEY_STORE_NAME = "AndroidKeyStore";
        private const string SECURE_STORAGE_ALIAS = "SecureStoragePluginKey";
        private const string CIPHER_TRANSFORMATION = "AES/GCM/NoPadding";
        /// <summary>
        /// The same length is used when creating the IV and when reading it back off the front of a
        /// stored value.
        /// </summary>
        private const int initializationVectorLen = 12;

        /// <summary>
        /// Called as an extension on the account string. Returns null when the key is absent or
        /// holds an empty string.
        /// </summary>
        public static string ValueForKey(this string account, string serviceName)
        {
            if (!HasKey(account, serviceName))
                return null;

            using (var preferences = GetPreferences())
            {
                var encryptedValue = preferences.GetString(GeneratePreferenceKey(account, serviceName), "");
                if (string.IsNullOrEmpty(encryptedValue))
                    return null;

                // A value that was altered, or was encrypted under a different key, fails the GCM
                // tag check; the exception from DoFinal is not caught here.
                return DecryptString(encryptedValue);
            }
        }

        public static bool SetValueForKey(string account, string password, string serviceName)
        {
            using (var preferences = GetPreferences())
            {
                using (var editor = preferences.Edit())
                {
                    try
                    {
                        editor.PutString(GeneratePreferenceKey(account, serviceName), EncryptString(password));
                        // Commit writes synchronously and its result is returned; an encryption
                        // failure is logged and gives false.
                        return editor.Commit();
                    }
                    catch (Exception)
                    {
                        DebugUtil.LogError("AccessKeyChain->Could not remove service:"+ serviceName);
                        return false;
                    }
                }
            }
        }

        public static bool RemoveValueForKey(string account, string serviceName, bool withRequest)
        {
            using (var preferences = GetPreferences())
            {
                using (ISharedPreferencesEditor editor = preferences.Edit())
                {
                    try
                    {
                        // Removing a key that is not present still commits, so the result reflects
                        // the write, not whether a value existed.
                        editor.Remove(GeneratePreferenceKey(account, serviceName));
                        return editor.Commit();
                    }
                    catch
                    {
                        DebugUtil.LogError("AccessKeyChain->Could not remove service:"+ serviceName);
                        return false;
                    }
                }
            }
        }

        private static bool HasKey(string account, string serviceName)
        {
            using (var preferences = GetPreferences())
            {
                return preferences.Contains(GeneratePreferenceKey(account, serviceName));
            }
        }

        private static ISharedPreferences GetPreferences()
        {
            return PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
        }

        private static string GeneratePreferenceKey(string account, string serviceName)
        {
            // Example: account "User1" and service "Mail" give "user1_mail". Keys that differ only
            // in letter case therefore share one entry.
            return (account + "_" + serviceName).ToLower();
        }

        private static IKey GetEncryptionKey()
        {
            var keystore = KeyStore.GetInstance(KEY_STORE_NAME);
            keystore.Load(null);

            // An existing key under the alias is reused, so values written in earlier runs stay
            // readable.
            if (keystore.ContainsAlias(SECURE_STORAGE_ALIAS))
                return keystore.GetKey(SECURE_STORAGE_ALIAS, null);

            var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEY_STORE_NAME);
            // The key is for AES-GCM without padding. Randomized encryption is not required, which
            // lets EncryptString pass in its own IV.
            keyGenerator.Init(new KeyGenParameterSpec.Builder(SECURE_STORAGE_ALIAS, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                                                    .SetBlockModes(KeyProperties.BlockModeGcm)
                                                    .SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
                                                    .SetRandomizedEncryptionRequired(false)
                                                    .Build());

            return keyGenerator.GenerateKey();
        }

        /// <summary>
        /// Both directions build their cipher here. The 128 is the GCM tag length in bits.
        /// Without an IV, an all-zero one is used.
        /// </summary>
        internal static Cipher GetCipher(CipherMode mode, byte[] iv = null)
        {
            iv = iv ?? new byte[initializationVectorLen];

            var cipher = Cipher.GetInstance(CIPHER_TRANSFORMATION);
            cipher.Init(mode, EncryptionKey.Value, new GCMParameterSpec(128, iv));
            return cipher;
        }

        /// <summary>
        /// The output is a random 12-byte IV, the UTF-8 bytes and a 16-byte tag, Base64 encoded. A
        /// 5-byte password gives 33 bytes, which is 44 characters.
        /// </summary>
        private static string EncryptString(string plainText)
        {
            // A fresh random IV is drawn for every encryption and stored in front of the
            // ciphertext, where DecryptString expects it.
            var iv = System.Security.Cryptography.RandomNumberGenerator.GetBytes(initializationVectorLen);
            var cipher = GetCipher(CipherMode.EncryptMode, iv);
            var bytes = Encoding.UTF8.GetBytes(plainText);
            bytes = iv.Concat(cipher.DoFinal(bytes)).ToArray();
            return Convert.ToBase64String(bytes);
        }

        private static string DecryptString(string cipherText)
        {
            var bytes = Convert.FromBase64String(cipherText);
            // The first 12 bytes become the IV. The rest is ciphertext plus tag, which DoFinal
            // checks and strips.
            var cipher = GetCipher(CipherMode.DecryptMode, bytes.Take(initializationVectorLen).ToArray());
            bytes = cipher.DoFinal(bytes.Skip(initializationVectorLen).ToArray());
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
