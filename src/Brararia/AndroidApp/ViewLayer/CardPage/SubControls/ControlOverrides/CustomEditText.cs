/*
 * A text box for multi-line editable cards. Once SetBinding has run, it keeps the ScrollView four
 * parents up from taking drag gestures during a drag and releases it when the touch ends.
 * SetBinding replaces the view model's own horizontal alignment handling with two bindings that
 * build Gravity from the horizontal and vertical alignments.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.ViewModel.Card.Items;
using Brararia.AndroidApp.Extensions.Binding;
using Android.Graphics;
using EldeNo.Dal.Page;
using Brararia.AndroidApp.Helper;
using EldeNo.Tools;
using VerticalContentAlignment = EldeNo.Dal.Page.ElementFieldEnums.VerticalContentAlignment;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls.ControlOverrides
{
  public class CustomEditText : EditText
  {
    /// <summary>
    /// False until SetBinding runs; until then OnTouchEvent passes every event straight to the
    /// base.
    /// </summary>
    private bool _activateProcessingMultilineBehavior;

    public CustomEditText(Context context) : base(context)
    {
    }



    public override bool OnTouchEvent(MotionEvent e)
    {
      // Without this the scrolling has a bug for multi line editable cards.
      if (_activateProcessingMultilineBehavior && Parent != null && Parent.Parent?.Parent?.Parent is ScrollView view)
      {
        // Move blocks the ScrollView from intercepting; Up and Cancel release it, so page
        // scrolling works again after the finger lifts. Other actions leave the setting unchanged.
        switch (e.Action)
        {
          case MotionEventActions.Up:
          case MotionEventActions.Cancel:
            view.RequestDisallowInterceptTouchEvent(false);
            break;
          case MotionEventActions.Move:
            view.RequestDisallowInterceptTouchEvent(true);
            break;
        }
      }
      return base.OnTouchEvent(e);
    }

    public void SetBinding(CardTextViewModel cardTextViewModel, CardItemView cardItemView)
    {
      _activateProcessingMultilineBehavior = true;
      //We need to unregister this because we need special handling for the raising ui and set it manually for multi line editable cards
      cardTextViewModel.UnRegisterSingleProperty(nameof(cardTextViewModel.HorizontalContentAlignment));

      // Sets only the horizontal flags; the vertical binding below ORs its flag into the view
      // model's current horizontal value.
      this.SetBinding(nameof(CardTextViewModel.HorizontalContentAlignment), new Extensions.Binding.Binding
      {
        Source = cardTextViewModel,
        CompareValues = false,
        Path = cardTextViewModel.GetName(x => x.HorizontalContentAlignment),
        SourceValue = () => cardTextViewModel.HorizontalContentAlignment,
        UIValue = (arg1, arg2) =>
        {
          if (arg2 && arg1 is GravityFlags horizontalGravity)
          {
            cardItemView.SetUiValue(() => { Gravity = horizontalGravity; });
          }

          return null;
        }
      });

      this.SetBinding(nameof(CardTextViewModel.VerticalContentAlignment), new Extensions.Binding.Binding
      {
        Source = cardTextViewModel,
        CompareValues = false,//VerticalContentAlignment, sometimes is not correct aligned after wizar - reload Editable Notice
        Path = cardTextViewModel.GetName(x => x.VerticalContentAlignment),
        SourceValue = () => cardTextViewModel.VerticalContentAlignment,
        UIValue = (arg1, arg2) =>
        {
          if (arg2)
          {
            if (arg1 is VerticalContentAlignment val)
            {
              // Undefined returns before changing anything, so neither gravity nor a fixed height
              // is applied. Example: Left plus Top gives Left | Top.
              var needToSetFixHeight = val != VerticalContentAlignment.Undefined;
              var gravity = cardTextViewModel.HorizontalContentAlignment;
              switch (val)
              {
                case VerticalContentAlignment.Undefined:
                  return null;
                case VerticalContentAlignment.Top:
                  gravity = gravity | GravityFlags.Top;
                  break;
                case VerticalContentAlignment.Center:
                  gravity = gravity | GravityFlags.Center;
                  break;
                case VerticalContentAlignment.Bottom:
                  gravity = gravity | GravityFlags.Bottom;
                  break;
              }

              cardItemView.SetUiValue(() =>
              {
                Gravity = gravity;
                if (needToSetFixHeight)
                {
                  if (Parent?.Parent is LinearLayout parentLayout)
                  {
                    // Appending "" turns a null Tag into an empty string, so the comparison works
                    // without a null check.
                    if (parentLayout.Tag + "" == "LineHorizontalLinearLayout")
                    {
                      // The same fixed height goes on both the row layout and this text;
                      // Invalidate and RequestLayout make the new heights take effect.
                      var fixHeight = AndroidHelper.PxToDp(500);//This fixes our horizontal Notice issue, becomes temporarily not visible after rebinding..
                      if (parentLayout.LayoutParameters != null)
                      {
                        parentLayout.LayoutParameters.Height = fixHeight;
                      }
                      if (LayoutParameters != null)
                      {
                        LayoutParameters.Height = fixHeight;
                      }
                      parentLayout.Invalidate();
                      parentLayout.RequestLayout();
                    }
                  }
                }
              });
            }
          }
          return null;
        }
      });

    }

  }
}
