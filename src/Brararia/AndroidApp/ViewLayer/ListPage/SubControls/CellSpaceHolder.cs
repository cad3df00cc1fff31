/*
 * An empty View with only the context constructor; it adds no drawing, layout or state of its own.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Brararia.AndroidApp.Helper;
using EldeNo;
using EldeNo.Dal.Page;

namespace Brararia.AndroidApp.ViewLayer.ListPage.SubControls
{
    public class CellSpaceHolder : View
    {
        public CellSpaceHolder(Context context) : base(context)
        {
        }
    }
}
