/*
 * Caller kinds for data operations; UNKNOWN is 0 and is therefore the default.
 */
namespace LannoVex.DAL
{
    public enum CurrentCallerMethod
    {
        UNKNOWN,
        VALIDATE,
        SETVALUE,
        MODIFY,
        MODIFYALL,
        INSERT,
        DELETE,
        DELETEALL,
        ONLINEFIELDINVALID,
        ONLINEFIELDUPDATE,
        VALIDATE_MODIFY,
        WINFORM,
    }
}
