/*
 * Shows a date, time or date-and-time value as tappable text on a white frame and opens a platform
 * picker to change it. Bind uses the concrete view model type to decide which parts the picker
 * shows. It wires a click that calls EnqueuePicker and listens for ShowPicker property changes,
 * which are what call ShowPicker. The picked value is written back to DateTime, DateValue or
 * TimeValue according to those flags. Display text, focus and enabled state are bound from the
 * view model.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo.Tools;
using static Brararia.AndroidApp.Helper.AndroidHelper;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CardDateTimeView : CardItemView
  {
    private ViewClickCommandBindingWithAvoidDoubleClick _checkButtonViewClickBinding;
    /// <summary>
    /// Set on every Bind and read later inside the picker callback, so they reflect the most recent
    /// Bind.
    /// </summary>
    private bool _showDate;
    private bool _showTime;
    private readonly TextView _controlView;
    private readonly FrameLayout _frameLayout;

    public CardDateTimeView(Android.Content.Context context, bool cardPageMode) : base()
    {
      CardPageMode = cardPageMode;

      _frameLayout = new FrameLayout(context);

      _frameLayout.SetBackgroundColor(Color.White);

      _controlView = new TextView(context);
      if (cardPageMode)
      {
        _controlView.SetTextAppearance(TextAppearance.medium);
      }
      _controlView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
      // Set after the text appearance, so 17sp replaces the appearance's size at construction
      // time.
      _controlView.TextSize = 17f;
      _controlView.SetTypeface(null, TypefaceStyle.Normal);

      _frameLayout.AddView(_controlView, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

      _controlView.SetPadding(Grid_1_0, Grid_0_5, Grid_1_0, Grid_0_5);
      _controlView.SetItemBackgroundSelectable();
      _controlView.Focusable = true;

      InitItemViews(_frameLayout, _controlView);
    }

    public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
    {
      base.Bind(itemViewModel, isPresentedInEditList: isPresentedInEditList);

      var cardDateTimeViewModel = itemViewModel as BaseDateTimeViewModel;
      if (cardDateTimeViewModel == null)
      {
        return;
      }
      // CardDateViewModel gives date only, CardTimeViewModel time only, CardDateTimeViewModel
      // both; any other BaseDateTimeViewModel subtype gives neither.
      _showDate = cardDateTimeViewModel is CardDateTimeViewModel || cardDateTimeViewModel is CardDateViewModel;
      _showTime = cardDateTimeViewModel is CardDateTimeViewModel || cardDateTimeViewModel is CardTimeViewModel;

      if (_controlView != null)
      {
        _checkButtonViewClickBinding = new ViewClickCommandBindingWithAvoidDoubleClick(_controlView, () =>
        {
          // A click does not open the picker itself; ShowPicker() runs only from the ShowPicker
          // binding below, and only while the item is enabled.
          if (ItemViewModel.IsEnabled)
          {
            cardDateTimeViewModel.EnqueuePicker();
          }
        });
      }



      // Picker property
      SetBinding(
        "ShowPicker",
        new Binding
        {
          Source = cardDateTimeViewModel,
          CompareValues = false,
          FireOnlyPropertyChange = true,
          ReadInitValue = false,
          Path = "ShowPicker",
          UIValue = (arg1, isSourceValue) =>
          {
            if (isSourceValue)
            {
              SetUiValue(() =>
              {
                ShowPicker();
              });
            }
            return null;
          },
        });

      // DisplayText
      SetBinding(
        "DisplayText",
        new Binding
        {
          Source = cardDateTimeViewModel,
          CompareValues = false,
          Path = cardDateTimeViewModel.GetName(vm => vm.DisplayText),
          SourceValue = () => cardDateTimeViewModel.DisplayText,
          UIValue = (isSourceValue, arg2) =>
          {
            if (arg2)
            {
              if (isSourceValue is string value)
              {
                SetUiValue(() =>
                {
                  _controlView.Text = value;
                });
              }
            }

            return null;
          },
        });


      SetBinding(
        "HasFocus",
        new Binding
        {
          Source = cardDateTimeViewModel,
          Path = cardDateTimeViewModel.GetName(vm => vm.HasFocus),
          SourceValue = () => cardDateTimeViewModel.HasFocus,
          UIValue = (arg1, isSourceValue) =>
          {
            if (isSourceValue)
            {
              if (arg1 is bool value)
              {
                // Changes focus only when the text view's current focus differs. Gaining focus
                // asks the view model to hide the soft keyboard before focusing.
                if (_controlView.HasFocus != value)
                {
                  if (value)
                  {
                    cardDateTimeViewModel.SendHideSoftKeyboard();
                  }

                  SetUiValue(() =>
                  {
                    if (value)
                    {
                      SetVisibleFocus(_controlView, isPresentedInEditList);
                    }
                    else
                    {
                      _controlView.ClearFocus();
                    }
                  });
                }
              }
            }

            return _controlView.HasFocus;
          },
        });

      SetBinding(
        "IsEnabled",
        new Binding
        {
          Source = ItemViewModel,
          CompareValues = false,
          Path = ItemViewModel.GetName(vm => vm.IsEnabled),
          SourceValue = () => ItemViewModel.IsEnabled,
          UIValue = (arg1, isSourceValue) =>
          {
            if (isSourceValue)
            {
              if (arg1 is bool value)
              {
                SetUiValue(() =>
                {
                  // The frame and the text view are enabled or disabled together.
                  _frameLayout.Enabled = _controlView.Enabled = value;
                });
              }
            }

            return null;
          },
        });

      if (_controlView != null)
      {
        _controlView.FocusChange += ControlView_FocusChange;
        // Styles are bound after the constructor's text settings, using EditText_TextSize.
        BindTextViewStyles(_controlView, EditText_TextSize);
      }
    }

    private void ControlView_FocusChange(object sender, View.FocusChangeEventArgs e)
    {
      if (ItemViewModel == null)
      {
        return;
      }
      ItemViewModel.HasFocus = e.HasFocus;
    }

    private void ShowPicker()
    {
      if (ItemViewModel == null)
      {
        return;
      }

      var cardDateTimeViewModel = (BaseDateTimeViewModel)ItemViewModel;

      if (!cardDateTimeViewModel.IsEnabled)
      {
        return;
      }

      // The picker starts at the view model's current DateTime. For date-only, DateValue gets
      // selected.Date with the time dropped. For time-only, TimeValue gets selected.TimeOfDay.
      // With neither flag nothing is written.
      ItemViewGroup.Context.ShowDateTimePicker(_showDate, _showTime, cardDateTimeViewModel.DateTime, selectedDateTime =>
      {
        if (_showDate)
        {
          if (_showTime)
          {
            cardDateTimeViewModel.DateTime = selectedDateTime;
          }
          else
          {
            cardDateTimeViewModel.DateValue = selectedDateTime.Date;
          }
        }
        else // only time
        {
          if (_showTime)
          {
            cardDateTimeViewModel.TimeValue = selectedDateTime.TimeOfDay;
          }
        }
      });
    }

    public override void Unbind()
    {
      base.Unbind();
      // Removes the handler added in Bind, so a later Bind does not add a second one.
      _controlView.FocusChange -= ControlView_FocusChange;
      _checkButtonViewClickBinding?.Unbind(_controlView);
    }

    public override View GetView()
    {
      return _controlView;
    }
  }
}
