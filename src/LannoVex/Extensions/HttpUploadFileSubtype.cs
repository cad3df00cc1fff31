/*
 * Two upload file kinds; LocalAppData is 0 and is therefore the default.
 */
namespace LannoVex.Extensions
{
    public enum HttpUploadFileSubtype
    {
        LocalAppData,
        CrashReport
    }
}
