/*
 * Holds the arguments of a page request and, when they carry a result, hooks a callback that
 * clears them once that result is set; listeners are notified under the StartRequest name either
 * way.
 */
using LannoVex.TL;

#nullable enable

namespace EldeNo.Model.PageRequest;

public class SimplePageRequestModel : BaseModel
{
    public PageEventArgs? ScriptArgs;

    public void StartRequest(PageEventArgs args)
    {
        ScriptArgs = args;
        if (ScriptArgs.Result != null)
        {
            ScriptArgs.Result.CustomActionAfterSetResult = HandleAction;
        }
        else
        {
                DebugUtil.LogError("SimplePageRequestModel, Result is null");
            }
        NotifyPropertyChanged(nameof(StartRequest));
    }

    private void HandleAction()
    {
        ScriptArgs = null;
    }
}
