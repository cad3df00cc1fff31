/*
 * Binds a card's check box item to its view model. The constructor creates the CheckBox and passes
 * it to InitItemViews. Bind pushes the checked and focus states from the view model and adds a
 * click handler that writes the box's state back. It also applies tint colors and maps IsEnabled
 * onto the box's clickability. CardPageMode decides between tinting the box drawable by checked
 * state and only setting the text color from the edit-list palette.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using EldeNo.Tools;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CardCheckBoxView : CardItemView
  {
    private readonly CheckBox _checkBoxView;
    private ViewClickCommandBindingWithAvoidDoubleClick _checkBoxViewClickBinding;

    public CardCheckBoxView(Android.Content.Context context, bool cardPageMode) : base()
    {
      CardPageMode = cardPageMode;
      _checkBoxView = new CheckBox(context);
      InitItemViews(_checkBoxView);
      _checkBoxView.Focusable = true;
    }

    public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
    {
      base.Bind(itemViewModel, isPresentedInEditList);

      var checkBoxViewModel = itemViewModel as CardCheckBoxViewModel;
      if (checkBoxViewModel == null)
      {
        return;
      }

      // Sets Checked only when it differs, so a value the click handler has just copied into
      // IsChecked does not write Checked a second time.
      SetBinding(
        "Caption",
        new Binding
        {
          Source = checkBoxViewModel,
          CompareValues = false,
          Path = checkBoxViewModel.GetName(vm => vm.IsChecked),
          SourceValue = () => checkBoxViewModel.IsChecked,
          UIValue = (arg1, arg2) =>
          {
            if (arg2)
            {
              if (arg1 is bool value)
              {
                if (_checkBoxView.Checked != value)
                {
                  SetUiValue(() =>
                  {
                    _checkBoxView.Checked = value;
                  });
                }
              }
            }
            return null;
          },
        });


      SetBinding(
        "HasFocus",
        new Binding
        {
          Source = checkBoxViewModel,
          Path = checkBoxViewModel.GetName(vm => vm.HasFocus),
          SourceValue = () => checkBoxViewModel.HasFocus,
          UIValue = (arg1, isSourceValue) =>
          {
            if (isSourceValue)
            {
              if (arg1 is bool value)
              {
                // On gaining focus the soft keyboard is hidden directly through
                // InputMethodManager, and only when the box is attached to a window (WindowToken
                // not null). Unlike the button views, focus is set or cleared here even if the box
                // is already in that state.
                if (value && _checkBoxView.Context != null && _checkBoxView.WindowToken != null)
                {
                  ((Android.Views.InputMethods.InputMethodManager)_checkBoxView.Context.GetSystemService(Android.Content.Context.InputMethodService))?.HideSoftInputFromWindow(_checkBoxView.WindowToken, 0);
                }
                SetUiValue(() =>
                {
                  if (value)
                  {
                    SetVisibleFocus(_checkBoxView, isPresentedInEditList);
                  }
                  else
                  {
                    _checkBoxView.ClearFocus();
                  }
                });
              }
            }

            return _checkBoxView.HasFocus;
          },
        });

      // The handler reads the box's own Checked value after the click. It moves focus to this
      // item, and only when Checked differs from IsChecked does it copy the value and run
      // Validate. For example, if the box is now true and IsChecked is false, IsChecked becomes
      // true and is validated.
      _checkBoxViewClickBinding = new ViewClickCommandBindingWithAvoidDoubleClick(_checkBoxView, () =>
      {
        checkBoxViewModel.ReleaseFocus();
        checkBoxViewModel.HasFocus = true;
        if (checkBoxViewModel.IsChecked != _checkBoxView.Checked)
        {
          checkBoxViewModel.IsChecked = _checkBoxView.Checked;
          checkBoxViewModel.Validate();
        }
      });

      SetColorStatList(checkBoxViewModel);

      SetBinding(
        "IsEnabled",
        new Binding
        {
          Source = ItemViewModel,
          Path = ItemViewModel.GetName(vm => vm.IsEnabled),
          SourceValue = () => ItemViewModel.IsEnabled,
          UIValue = (arg1, isSourceValue) =>
          {
            if (isSourceValue)
            {
              if (arg1 is bool value)
              {
                // IsEnabled controls Clickable rather than Enabled. Inside the UI update the
                // colors are rebuilt only when Enabled differs from the new value.
                if (_checkBoxView.Clickable != value)
                {
                  SetUiValue(() =>
                  {
                    _checkBoxView.Clickable = value;
                    if (_checkBoxView.Enabled != value)
                    {
                      SetColorStatList(checkBoxViewModel);
                    }
                  });
                }
              }
            }

            return _checkBoxView.Clickable;
          },
        });

      // Subscribed on every Bind; the handler only writes focus changes to ItemViewModel.
      _checkBoxView.FocusChange += CheckBoxView_FocusChange;
    }

    private void CheckBoxView_FocusChange(object sender, View.FocusChangeEventArgs e)
    {
      if (ItemViewModel == null)
      {
        return;
      }
      ItemViewModel.HasFocus = e.HasFocus;
    }

    private void SetColorStatList(CardCheckBoxViewModel checkBoxViewModel)
    {
      try
      {
        if (CardPageMode)
        {
          // A null ButtonDrawable is skipped. Any exception is logged and not rethrown, so a
          // failed tint leaves the existing colors in place.
          _checkBoxView.ButtonDrawable?.SetTintList(BuildCheckboxColorColorStateList(checkBoxViewModel));
        }
        else
        {
          _checkBoxView.SetTextColor(new Color(ItemViewModel.EditableListContentText.ArgbInt));
        }
      }
      catch (Exception ex)
      {
        DebugUtil.LogError("CardCheckBoxView->SetColorStatList, exception:" + ex.Message + ", stack:" + ex.StackTrace);
      }
    }

    private ColorStateList BuildCheckboxColorColorStateList(CardCheckBoxViewModel checkBoxViewModel)
    {
      // States are matched in order. A negative attribute means the state is absent, so an
      // unchecked box gets TextDisabledColor and a checked box gets TextColor.
      return new ColorStateList(
        new int[][]
        {
            new int[]{ -Android.Resource.Attribute.StateChecked },
            new int[]{ Android.Resource.Attribute.StateChecked }
        },
        new int[]
        {
            new Color(checkBoxViewModel.TextDisabledColor(CardPageMode).ArgbInt),
            new Color(checkBoxViewModel.TextColor(CardPageMode).ArgbInt),
        });
    }

    public override void Unbind()
    {
      base.Unbind();
      _checkBoxViewClickBinding?.Unbind(_checkBoxView);
    }

    public override View GetView()
    {
      return _checkBoxView;
    }
  }
}
