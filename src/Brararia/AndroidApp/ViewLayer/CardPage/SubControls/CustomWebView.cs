/*
 * A web view that, while disabled, consumes the Up event ending a single tap, so taps do not reach
 * the page while scrolling and zooming still pass through. The flag starts false, so taps are
 * blocked until SetIsEnabled(true) is called.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CustomWebView : WebView
  {
    private readonly GestureDetector _detector;
    private bool _isSingleTap;
    private bool _isEnabled;
    public CustomWebView(Context context) : base(context)
    {
      var gestureListener = new GestureListener(this);
      _detector = new GestureDetector(context, gestureListener);
    }

    public void SetIsEnabled(bool isEnabled)
    {
      _isEnabled = isEnabled;
    }

    private class GestureListener : GestureDetector.SimpleOnGestureListener
    {
      private readonly CustomWebView _customWebView;
      public GestureListener(CustomWebView customWebView)
      {
        _customWebView = customWebView;
      }
      public override bool OnSingleTapConfirmed(MotionEvent e)
      {
        _customWebView._isSingleTap = true;
        return false;
      }

      public override bool OnSingleTapUp(MotionEvent e)
      {
        _customWebView._isSingleTap = true;
        return false;
      }
    }


    /// <summary>
    /// Down clears the tap flag; the detector's listener sets it on Up for a tap, so the check that
    /// follows sees it in the same call.
    /// </summary>
    public override bool OnTouchEvent(MotionEvent e)
    {
      if (_isEnabled == false)
      {
        if (e.Action == MotionEventActions.Down)
        {
          _isSingleTap = false;
        }

        _detector.OnTouchEvent(e);

        if (_isSingleTap && e.Action == MotionEventActions.Up)
        {
          return true;
        }
      }
      return base.OnTouchEvent(e);
    }
  }

}
