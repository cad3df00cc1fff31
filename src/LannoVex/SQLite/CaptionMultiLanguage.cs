/*
 * Pairs a caption with its language code and numeric language ID.
 */
namespace LannoVex.SQLite
{
    internal class CaptionMultiLanguage
    {
        public string languageCode { get; set; }
        public int langID { get; set; }

        public string caption { get; set; }
    }
}
