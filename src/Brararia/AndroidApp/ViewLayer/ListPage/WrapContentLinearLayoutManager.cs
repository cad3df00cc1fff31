/*
 * A LinearLayoutManager whose child layout pass catches any exception from the base implementation
 * and logs it instead of letting it propagate.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;
using EldeNo;

namespace Brararia.AndroidApp.ViewLayer.ListPage
{
    public class WrapContentLinearLayoutManager : LinearLayoutManager
    {
        public WrapContentLinearLayoutManager(Context context) : base(context)
        {
        }

        public override void OnLayoutChildren(RecyclerView.Recycler? recycler, RecyclerView.State? state)
        {
            try
            {
                base.OnLayoutChildren(recycler, state);
            }
            catch (Exception ex)
            {
                // Only the message is logged; this layout pass ends wherever the base call
                // stopped.
                DebugUtil.LogError("WrapContentLinearLayoutManager->OnLayoutChildren, exception:" + ex.Message);
            }
        }
    }
}
