/*
 * Single-line caption label that ends overflowing text with an ellipsis, caps its width at 14 ems
 * and sets its text size in raw pixels from Caption_TextSize.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using static Brararia.AndroidApp.Helper.AndroidHelper;
using EldeNo.ImportedCode;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CardCaptionTextView : TextView
  {
    public bool IsDefinedAsCaptionIsVisible { get; set; }

    public CardCaptionTextView(Context context) : base(context)
    {
      Ellipsize = TextUtils.TruncateAt.End;
      SetSingleLine(true);
      SetMaxEms(14);
      SetTextSize(Android.Util.ComplexUnitType.Px, Caption_TextSize);
    }
  }
}
