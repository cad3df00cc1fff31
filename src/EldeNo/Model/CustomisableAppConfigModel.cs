/*
 * Loads app customization settings (login page switches, default branding, a push registration
 * flag and demo accounts) from a JSON byte payload that a callback supplies. The loader
 * constructor decodes the bytes and deserializes them into a temporary instance of the same class,
 * then copies its values over. Any failure leaves the defaults in place and is only logged.
 */
using System;
using System.Collections.Generic;
using LannoVex;
using Newtonsoft.Json;
using System.Text;

namespace EldeNo.Model
{
    public class CustomConfigModel
    {
        /// <summary>
        /// Newtonsoft uses this parameterless constructor when deserializing, so the property
        /// initializers supply the defaults for any keys the JSON omits.
        /// </summary>
        public CustomConfigModel() { }
        public LoginPageConfig LoginPageConfig { get; set; } = new LoginPageConfig();
        public LannoVex.Branding DefaultBrandingConfig { get; set; }
        public bool RegisterPushwoosh { get; set; }
        public DemoAccountConfig DemoAccountConfig { get; set; } = new DemoAccountConfig();

        public CustomConfigModel(Func<byte[]> loadCustomConfigModelJsonContent)
        {
            try
            {
                var bytes = loadCustomConfigModelJsonContent?.Invoke();
                // A null callback or a null payload keeps the defaults: LoginPageConfig and
                // DemoAccountConfig empty, DefaultBrandingConfig null and RegisterPushwoosh false.
                if (bytes == null)
                {
                    return;
                }
                // A UTF-8 byte order mark, if the payload has one, decodes to U+FEFF, so it is
                // stripped here and the JSON parser never sees it before the opening brace.
                var json = Encoding.UTF8.GetString(bytes, 0, bytes.Length)
                    .TrimStart('\uFEFF');
                var customConfigModel = JsonConvert.DeserializeObject<CustomConfigModel>(json);
                if (customConfigModel == null)
                {
                    return;
                }
                // Only LoginPageConfig falls back to a new instance when the JSON sets it to an
                // explicit null; the other values are copied exactly as deserialized.
                LoginPageConfig = customConfigModel.LoginPageConfig ?? new LoginPageConfig();
                DefaultBrandingConfig = customConfigModel.DefaultBrandingConfig;
                RegisterPushwoosh = customConfigModel.RegisterPushwoosh;
                DemoAccountConfig = customConfigModel.DemoAccountConfig;
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"CustomConfigModel, constructor, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }
    }

    public class LoginPageConfig
    {
        public bool HideQrCodeButton { get; set; }
        public bool HideAddAccount { get; set; }
        public bool HideDeleteAccount { get; set; }
        public bool HideAddAccountHelpButton { get; set; }
        public bool OnUrlRequestSetUsernameForFullname { get; set; }
    }

    public class DemoAccountConfig
    {
        public bool DoNotUseBrarariaDemoAccounts { get; set; }
        public List<DemoAccountEntryConfig> DemoAccountEntryConfigs { get; set; } = new List<DemoAccountEntryConfig>();
    }

    public class DemoAccountEntryConfig
    {
        public List<DemoAccountEntryTranslationConfig> DemoAccountEntryTranslationConfigs { get; set; }
        public string Instance { get; set; }
        public string Password { get; set; }
    }

    public class DemoAccountEntryTranslationConfig
    {
        public int LangId { get; set; }
        public string FullName { get; set; }
    }
}
