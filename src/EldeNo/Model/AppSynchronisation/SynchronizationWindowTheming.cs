/*
 * Holds the header colours for the synchronization window. Init copies the Sfa frame colours when
 * it is given an OnlinePageModel and sets all three colours to null for any other page model.
 */
using EldeNo.ComplexDataTypes;

namespace EldeNo.Model.AppSynchronisation
{
    public class SynchronizationWindowTheming
    {
        public BrarariaColor HeaderBackgroundColor { get; set; }
        public BrarariaColor HeaderTextColor { get; set; }
        public BrarariaColor HeaderButtonTextColor { get; set; }

        public void Init(PageModel pageModel)
        {
            // The as cast gives null both for a null pageModel and for any other page type, so
            // both cases go to the else branch and clear the colours.
            var onlinePageModel = pageModel as OnlinePageModel;
            if (onlinePageModel != null)
            {
                HeaderBackgroundColor = onlinePageModel.Sfa.FrameBackgroundColor;
                HeaderTextColor = onlinePageModel.Sfa.FrameTextColor;
                HeaderButtonTextColor = onlinePageModel.Sfa.FrameButtonIconColor;
            }
            else
            {
                HeaderButtonTextColor = null;
                HeaderTextColor = null;
                HeaderBackgroundColor = null;
            }
        }
    }
}
