using LannoVex.SQLite;
using LannoVex;

namespace EldeNo.Model.LoginPage
{
    public class LocalUserXmlInfoExtended : LocalUserXmlInfo
    {
        public string Password { get; set; } = "";

        public bool IsDemoAccount { get; set; }

        public bool IsAddAccount { get; set; }

        /// <summary>
        /// Default text colour for every account row unless a caller sets another.
        /// </summary>
        public string TextColor { get; set; } = "#F5F5F5";
        public string ToolTip { get; set; }

        /// <summary>
        /// Copies the stored account fields into the extended model; Password, IsDemoAccount and
        /// IsAddAccount keep their defaults. The tooltip shows the instance only for accounts that
        /// exist locally, otherwise it stays null.
        /// </summary>
        public static LocalUserXmlInfoExtended Transform(LocalUserXmlInfo coreSingleInfo)
        {
            return new LocalUserXmlInfoExtended
            {
                BundleVersion = coreSingleInfo.BundleVersion,
                ExistLocal = coreSingleInfo.ExistLocal,
                FullName = coreSingleInfo.FullName,
                Instance = coreSingleInfo.Instance,
                LastActiveInstance = coreSingleInfo.LastActiveInstance,
                UserName = coreSingleInfo.UserName,
                DbName = coreSingleInfo.DbName,
                ToolTip = coreSingleInfo.ExistLocal ? coreSingleInfo.Instance : null,
                BiometricLoginActivated = coreSingleInfo.BiometricLoginActivated,
                InstanceName = coreSingleInfo.InstanceName
            };
        }
    }
}
