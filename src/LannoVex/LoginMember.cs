/*
 * Holds login results: a success flag and user message, data member and object count, full name,
 * language ID, company, database name, instance, bundle version, an untyped branding object and
 * DbInfo.
 */
namespace LannoVex
{
    internal class LoginMember
    {
        public string data_member { get; set; }
        public bool success { get; set; }
        public string user_message { get; set; }
        public int dataObjCount { get; set; }
        public string fullname { get; set; }
        public int langID { get; set; }

        public string company { get; set; }

        public string dbName { get; set; }

        public string instance { get; set; }

        public int bundleVersion { get; set; }

        public object branding { get; set; }

        public string DbInfo { get; set; }
    }
}
