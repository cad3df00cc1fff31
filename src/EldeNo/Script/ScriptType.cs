/*
 * Script kinds; None is 0, so an unset ScriptType reads as None.
 */
namespace EldeNo.Script
{
    public enum ScriptType
    {
        None,
        Undefined,
        OnAfterGetRecord,
        SyncScript,
        OnOpenMenu
    }
}
