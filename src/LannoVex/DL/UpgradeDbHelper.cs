/*
 * Switches company names, technical company suffixes and sync data members between plain text and
 * UTF-8 Base64, depending on the protocol version. Sync data follows the session's EPR protocol
 * version, which caps any version the caller passes, while the company helpers branch on
 * VersionManager's check for protocol 2. Technical suffixes end in one extra character that is
 * dropped before decoding and written as "$" when encoding.
 */
using System;
using Newtonsoft.Json.Linq;
using LannoVex.BL;
using LannoVex.Version_Management;
using System.Text;

namespace LannoVex.DL
{


	class UpgradeDbHelper
	{
		internal static string FallbackConvertDataMemberForSyncData(string dataMember, int dataPackageProtocolVersion = int.MaxValue)
		{
			// The cap turns the default int.MaxValue into the session's version; negative versions
			// match no case and reach the throw.
			if (dataPackageProtocolVersion > Session.GetInstance().EPRProtocolVersion)
			{
				dataPackageProtocolVersion = Session.GetInstance().EPRProtocolVersion;
			}

			switch (dataPackageProtocolVersion)
			{
				case int version when version >= 3:
					return Encoding.UTF8.GetString(Convert.FromBase64String(dataMember));
				case 2:
					return dataMember;
				case 1:
				case 0:
					// Example: "ab$c" becomes Base64 of "ab" plus "$c". Replace removes every "$c"
					// in the string, not only the last one.
					if (dataMember.Contains("$"))
					{
						var splitted = dataMember.Split('$');
						var lastSplitPart = splitted[splitted.Length - 1];
						return Convert.ToBase64String(Encoding.UTF8.GetBytes(dataMember.Replace("$" + lastSplitPart, ""))) + "$" + lastSplitPart;
					}
					else
					{
						return dataMember;
					}
			}

			throw new Exception(string.Format("unknown dataPackageProtocolVersion:{0}", dataPackageProtocolVersion));
		}

		internal static string ConvertTechnicalCompanySuffixFromBase64(string objectName, string technicalCompanySuffix)
		{
			if (VersionManager.CheckForFeatureActivatingWithProtocolVersion(2))
			{
				return objectName;
			}
			if (!string.IsNullOrEmpty(objectName) && !string.IsNullOrEmpty(technicalCompanySuffix))
			{
				// The suffix's final character is dropped before decoding, which is the position
				// where ConvertJsonCompanies appends "$".
				var technicalCompanyName1 = Encoding.UTF8.GetString(Convert.FromBase64String(technicalCompanySuffix.Remove(technicalCompanySuffix.Length - 1, 1)));
				return objectName.Replace(technicalCompanySuffix.Remove(technicalCompanySuffix.Length - 1, 1), technicalCompanyName1.Replace('.', '_').Replace(" ", ""));
			}
			return objectName;
		}
		internal static string ConvertCompanyNameFromBase64(string base64CompanyName)
		{
			if (!VersionManager.CheckForFeatureActivatingWithProtocolVersion(2))
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(base64CompanyName));
			}
			return base64CompanyName;
		}

		/// <summary>
		/// This is the inverse of ConvertCompanyNameFromBase64: it decodes only when the protocol 2
		/// feature is active.
		/// </summary>
		internal static string GetCompanyNameFromBase64(string base64CompanyName)
		{
			if (VersionManager.CheckForFeatureActivatingWithProtocolVersion(2))
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(base64CompanyName));
			}
			return base64CompanyName;
		}

		internal static JObject ConvertJsonCompanies(JObject comp)
		{
			if (!VersionManager.CheckForFeatureActivatingWithProtocolVersion(2))
			{
				// Each entry is changed in place, so the returned object is the same instance that
				// was passed in.
				foreach (var company in comp["obj"])
				{
					var company2 = (JObject)company;

					company2["company"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(company2["company"].ToString()));
					company2["tname"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(company2["tname"].ToString().Remove(company2["tname"].ToString().Length - 1, 1))) + "$";
				}
			}

			return comp;
		}

		internal static string ConvertCompanyNameToBase64ProtocolVersion1(string company)
		{
			// Only an exact version of 1 encodes; versions 0, 2 and above return the name
			// unchanged.
			if (Session.GetInstance().EPRProtocolVersion == 1)
			{
				return Convert.ToBase64String(Encoding.UTF8.GetBytes(company));
			}
			return company;
		}
	}
}
