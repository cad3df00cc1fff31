/*
 * Builds a card button that shows either a text button with an optional leading icon or an
 * icon-only image button, stacked in one FrameLayout with one of them hidden. The constructor
 * creates and styles both controls once. Bind picks the visible one from the view model's caption
 * and image flags, registers bindings for icon, caption, text color, focus, enabled state and
 * background, and attaches a click handler to the chosen view. Focus flows both ways: the HasFocus
 * binding moves focus on the text button, and the FocusChange handler writes it back to the view
 * model. Unbind detaches the focus handler and the click binding.
 */
using System.Linq.Expressions;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using static Brararia.AndroidApp.Helper.AndroidHelper;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.ImportedCode;
using EldeNo.Tools;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CardButtonView : CardItemView
  {
    private readonly Button _button;
    private readonly ImageButton _imageButton;
    private ViewClickCommandBindingWithAvoidDoubleClick _checkButtonViewClickBinding;
    /// <summary>
    /// Holds whichever of the two buttons Bind made visible; the click binding is created for it,
    /// and Unbind passes it back to detach that binding.
    /// </summary>
    private View _view;

    private CardButtonViewModel _viewModel;

    public CardButtonView(Android.Content.Context context) : base()
    {
      // Both buttons fill the same FrameLayout and so overlap; Bind sets one to ViewStates.Gone,
      // which takes it out of layout and touch handling.
      var controlRoot = new FrameLayout(context);
      _button = new Button(context);
      _imageButton = new ImageButton(context);

      // 12dp horizontal and 10dp vertical padding, converted to pixels for the current screen
      // density.
      _button.SetPadding(AndroidHelper.DpToPx(12), AndroidHelper.DpToPx(10), AndroidHelper.DpToPx(12), AndroidHelper.DpToPx(10));

      controlRoot.AddView(_button, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { LeftMargin = 0, RightMargin = 0 });
      controlRoot.AddView(_imageButton, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { LeftMargin = 0, RightMargin = 0 });

      AndroidHelper.SetItemBackgroundSelectable(_button);
      AndroidHelper.SetItemBackgroundSelectable(_imageButton);

      _button.CompoundDrawablePadding = Grid_0_5;
      _button.SetTextSize(Android.Util.ComplexUnitType.Px, Default_Button_TextSize);
      // One ellipsized line with zero minimum size lets the button shrink to its text instead of
      // keeping the platform's default minimum dimensions.
      _button.SetLines(1);
      _button.Ellipsize = TextUtils.TruncateAt.End;
      _button.DeactivateTextWithAllCapitalLetters();
      _button.SetMinimumHeight(0);
      _button.SetMinimumWidth(0);
      _button.Gravity = GravityFlags.Left;
      _button.Focusable = true;

      InitItemViews(controlRoot);
    }

    public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
    {
      base.Bind(itemViewModel);

      _viewModel = itemViewModel as CardButtonViewModel;
      // Any other view model type returns here with no bindings and no click handler attached.
      if (_viewModel == null)
      {
        return;
      }

      // IconImageView
      if (_viewModel.ShowButtonImage)
      {
        // Registered only when an image is to be shown. With a visible caption the icon becomes
        // the text button's left compound drawable; otherwise it goes into the image button. A
        // null drawable changes nothing. In an edit list the icon color comes from
        // EditableListContentButtonIcon instead of IconColor.
        SetBinding(
          "Icon",
          new Binding
          {
            Source = _viewModel,
            CompareValues = false,
            Path = _viewModel.GetName(vm => vm.Icon),
            SourceValue = () => _viewModel.Icon,
            UIValue = (arg1, arg2) =>
            {
              // The second argument marks a value coming from the view model; only those values
              // update the UI.
              if (arg2)
              {
                if (arg1 is string iconName)
                {
                  SetUiValue(() =>
                  {
                    var drawable = ItemViewGroup.Context.GetIconDrawable(new BrarariaIcon(iconName, Grid_1_5, isPresentedInEditList ? _viewModel.EditableListContentButtonIcon : _viewModel.IconColor), PlatformVariables.ForegroundColor);
                    if (drawable != null)
                    {
                      if (_viewModel.IsCaptionVisible)
                      {
                        _button.SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);
                      }
                      else
                      {
                        _imageButton.SetImageDrawable(drawable);
                      }
                    }
                  });
                }
              }

              return null;
            },
          });
      }

      // Caption
      if (_viewModel.IsCaptionVisible)
      {
        // The caption takes precedence: with both flags set, the text button is shown and carries
        // the icon as a compound drawable, and the image button stays hidden.
        _view = _button;
        _button.Visibility = ViewStates.Visible;
        _imageButton.Visibility = ViewStates.Gone;

        SetBinding(
          "Caption",
          new Binding
          {
            Source = _viewModel,
            CompareValues = false,
            Path = _viewModel.GetName(vm => vm.Caption),
            SourceValue = () => _viewModel.Caption,
            UIValue = (value, arg2) =>
            {
              if (arg2)
              {
                if (value is string str)
                {
                  SetUiValue(() =>
                  {
                    _button.Text = str;
                  });
                }
              }

              return null;
            },
          });
      }
      else if (_viewModel.ShowButtonImage)
      {
        _view = _imageButton;
        _button.Visibility = ViewStates.Gone;
        _imageButton.Visibility = ViewStates.Visible;
      }
      else
      {
        // With neither caption nor image, the text button is still shown and its text is a single
        // space.
        _view = _button;
        _button.Visibility = ViewStates.Visible;
        _imageButton.Visibility = ViewStates.Gone;
        _button.Text = " ";
      }



      if (_view != null)
      {
        // Clicks run the command only when it exists and CanExecute(null) is true, and the view is
        // given visible focus before Execute.
        _checkButtonViewClickBinding = new ViewClickCommandBindingWithAvoidDoubleClick(_view, () =>
        {
          if (_viewModel?.ClickCommand != null && _viewModel.ClickCommand.CanExecute(null))
          {
            SetVisibleFocus(_view, isPresentedInEditList);
            _viewModel.ClickCommand.Execute(null);
          }
        });
      }

      // Only the text button gets this color. In an edit list the value read is
      // EditableListContentButtonText, but the binding still listens on the TextColor property
      // path.
      SetBinding(
        "TextColor",
        new Binding
        {
          Source = _viewModel,
          CompareValues = false,
          Path = _viewModel.GetName(vm => vm.TextColor),
          SourceValue = () => isPresentedInEditList ? _viewModel.EditableListContentButtonText : _viewModel.TextColor,
          UIValue = (arg1, arg2) =>
          {
            if (arg2)
            {
              if (arg1 is BrarariaColor colorValue && _button != null)
              {
                SetUiValue(() =>
                {
                  _button.SetTextColor(new Color(colorValue.ArgbInt));
                });
              }
            }
            return null;
          },
        });


      // UI work happens only when the button's focus differs from the requested value. Gaining
      // focus first asks the view model to hide the soft keyboard. The button's actual focus state
      // is returned.
      SetBinding(
        "HasFocus",
        new Binding
        {
          Source = _viewModel,
          Path = _viewModel.GetName(vm => vm.HasFocus),
          SourceValue = () => _viewModel.HasFocus,
          UIValue = (arg1, isSourceValue) =>
          {
            if (isSourceValue)
            {
              if (arg1 is bool value)
              {
                if (_button.HasFocus != value)
                {
                  if (value)
                  {
                    _viewModel.SendHideSoftKeyboard();
                  }
                  SetUiValue(() =>
                  {
                    if (value)
                    {
                      SetVisibleFocus(_button, isPresentedInEditList);
                    }
                    else
                    {
                      _button.ClearFocus();
                    }
                  });
                }
              }
            }

            return _button.HasFocus;
          },
        });

      // Only the text button's Enabled flag follows IsEnabled; the image button is not changed
      // here.
      SetBinding(
        "IsEnabled",
        new Binding
        {
          Source = _viewModel,
          Path = _viewModel.GetName(vm => vm.IsEnabled),
          SourceValue = () => _viewModel.IsEnabled,
          UIValue = (arg1, isSourceValue) =>
          {
            if (isSourceValue)
            {
              if (arg1 is bool value)
              {
                if (_button != null)
                {
                  SetUiValue(() =>
                  {
                    _button.Enabled = value;
                  });
                }
              }
            }

            return _button.Enabled;
          },
        });

      // The color goes to both buttons, so it stays in effect whichever one is visible.
      SetBinding(
        "BackgroundColor",
        new Binding
        {
          Source = _viewModel,
          CompareValues = false,
          Path = _viewModel.GetName(vm => vm.BackgroundColor),
          SourceValue = () => isPresentedInEditList ? _viewModel.EditableListContentButtonBackground : _viewModel.BackgroundColor,
          UIValue = (arg1, arg2) =>
          {
            if (arg2)
            {
              if (arg1 is BrarariaColor colorValue && _button != null)
              {
                SetUiValue(() =>
                {
                  _imageButton?.SetBackgroundColor(new Color(colorValue.ArgbInt));
                  _button?.SetBackgroundColor(new Color(colorValue.ArgbInt));
                });
              }
            }
            return null;
          },
        });
      // Subscribed on every Bind and removed in Unbind, so each Bind needs a matching Unbind to
      // avoid stacking handlers.
      _button.FocusChange += Button_FocusChange;
    }

    private void Button_FocusChange(object sender, View.FocusChangeEventArgs e)
    {
      if (_viewModel != null)
      {
        // Writing HasFocus back makes the HasFocus binding see the button already in that state;
        // its inequality check then skips any further focus change.
        _viewModel.HasFocus = e.HasFocus;
      }
    }

    public override View GetView()
    {
      return _button;
    }

    public override void Unbind()
    {
      base.Unbind();
      _button.FocusChange -= Button_FocusChange;
      _checkButtonViewClickBinding?.Unbind(_view);
    }
  }
}
