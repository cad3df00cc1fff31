/*
 * Shows a card option as a Spinner inside a FrameLayout and keeps the spinner and its
 * CardOptionViewModel in step. Model changes reach the spinner through bindings for SelectedIndex,
 * HasFocus and IsEnabled. User changes flow back through the ItemSelected and FocusChange
 * handlers, which write SelectedIndex and HasFocus on the model. Both directions compare old and
 * new values first, so an update does not bounce back. CustomArrayAdapter supplies the spinner
 * rows, colors them by mode and marks the model focused when drop-down rows are built.
 */
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo.Tools;
using Java.Util;
using BrarariaColor = EldeNo.ComplexDataTypes.BrarariaColor;
using Binding = Brararia.AndroidApp.Extensions.Binding.Binding;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
    public class CardOptionView : CardItemView
    {
        private readonly Spinner _spinnerView;
        private CardOptionViewModel _optionViewModel;
        private bool _isPresentedInEditList;

        readonly FrameLayout _frameLayout;

        /// <summary>
        /// Builds the views before any model is known. The frame becomes the item group and the
        /// spinner the control, so base bindings hide the frame but color the spinner. Edit-list
        /// mode gets a white frame, and card-page mode gets the default input paddings on the
        /// spinner instead.
        /// </summary>
        public CardOptionView(Context context, bool cardPageMode)
        {
            CardPageMode = cardPageMode;

            _frameLayout = new FrameLayout(context);
            if (!CardPageMode)
            {
                _frameLayout.Background = new ColorDrawable(Color.White);
            }

            _spinnerView = new Spinner(context);
            if (cardPageMode)
            {
                AndroidHelper.SetDefaultInputFieldPaddings(_spinnerView); 
            }
            _spinnerView.Focusable = true;
            _spinnerView.SetMinimumHeight(AndroidHelper.Grid_2_5);

            _frameLayout.AddView(_spinnerView,
                new FrameLayout.LayoutParams(MATCH_PARENT, MATCH_PARENT) { LeftMargin = 0, RightMargin = 0 });

            InitItemViews(_frameLayout, _spinnerView);
        }

        /// <summary>
        /// base.Bind runs first, so the shared bindings exist even for a model that is not a
        /// CardOptionViewModel; such a model gets no option-specific bindings.
        /// </summary>
        public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
        {
            base.Bind(itemViewModel, isPresentedInEditList);
            if (!(itemViewModel is CardOptionViewModel cardOptionViewModel))
            {
                return;
            }
            _optionViewModel = cardOptionViewModel;
            _isPresentedInEditList = isPresentedInEditList;

            // The adapter gets the same mode flags, so its rows use the card-page or edit-list
            // text colors.
            CustomArrayAdapter<string> dataAdapter =
                new CustomArrayAdapter<string>(CardPageMode,
                    cardOptionViewModel,
                    ItemViewGroup.Context,
                    Android.Resource.Layout.SimpleSpinnerItem,
                    cardOptionViewModel.Options,
                    isPresentedInEditList);

            dataAdapter.SetDropDownViewResource(
                Android.Resource.Layout.SimpleSpinnerDropDownItem);

            _spinnerView.Adapter = dataAdapter;

            //Model->UI
            this.SetBinding(nameof(CardOptionViewModel.SelectedIndex),
                new Binding
                {
                    Source = _optionViewModel,
                    Path = _optionViewModel.GetName(x => x.SelectedIndex),
                    SourceValue = () => _optionViewModel.SelectedIndex,
                    CompareValues = false,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2)
                        {
                            if (arg1 is int selectedIndex)
                            {
                                // Skips SetSelection when the spinner already shows the index.
                                // Example: with model index 2 and the spinner at 0,
                                // SetSelection(2) is queued. When the spinner reports the change,
                                // SpinnerView_ItemSelected sees equal values and writes nothing
                                // back.
                                if (selectedIndex != _spinnerView.SelectedItemPosition)
                                {
                                    SetUiValue(() =>
                                    {
                                        _spinnerView.SetSelection(selectedIndex);
                                    });
                                }
                            }
                        }

                        return null;
                    }
                }
            );

            this.SetBinding(nameof(CardOptionViewModel.HasFocus),
                new Binding
                {
                    Source = _optionViewModel,
                    Path = _optionViewModel.GetName(x => x.HasFocus),
                    SourceValue = () => _optionViewModel.HasFocus,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2)
                        {
                            if (arg1 is bool hasFocus)
                            {
                                // Acts only when the spinner's focus differs from the model's. The
                                // request to hide the soft keyboard is sent at once, outside
                                // SetUiValue, while the focus change itself is queued.
                                if (_spinnerView.HasFocus != hasFocus)
                                {
                                    if (hasFocus)
                                    {
                                        _optionViewModel.SendHideSoftKeyboard();
                                    }

                                    SetUiValue(() =>
                                    {
                                        if (hasFocus)
                                        {
                                            SetVisibleFocus(_spinnerView, isPresentedInEditList);
                                        }
                                        else
                                        {
                                            _spinnerView.ClearFocus();
                                        }
                                    });
                                }
                            }
                        }

                        // Returns the spinner's focus as read now, before any queued focus change
                        // has run.
                        return _spinnerView.HasFocus;
                    }
                }
            );

            // Handlers are added on every Bind, so Unbind must remove them before the view is
            // bound again, or each event would be handled more than once.
            _spinnerView.ItemSelected += SpinnerView_ItemSelected;
            _spinnerView.FocusChange += SpinnerView_FocusChange;

            this.SetBinding(nameof(CardOptionViewModel.IsEnabled),
                new Binding
                {
                    Source = _optionViewModel,
                    CompareValues = false,
                    Path = _optionViewModel.GetName(x => x.IsEnabled),
                    SourceValue = () => _optionViewModel.IsEnabled,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2)
                        {
                            if (arg1 is bool isEnabled)
                            {
                                SetUiValue(() =>
                                {
                                    // Frame and spinner are enabled or disabled together.
                                    _frameLayout.Enabled = _spinnerView.Enabled = isEnabled;
                                });
                            }
                        }

                        return null;
                    }
                }
            );
        }

        /// <summary>
        /// Copies the spinner's focus to the model; the HasFocus binding then finds equal values
        /// and does nothing. The shown item, the spinner's first child, uses ContentTextFocusColor
        /// while focused and TextColor otherwise.
        /// </summary>
        private void SpinnerView_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (_optionViewModel == null)
            {
                return;
            }

            _optionViewModel.HasFocus = e.HasFocus;

            if (_spinnerView.GetChildAt(0) is TextView textView)
            {
                textView.SetTextColor(new Color(e.HasFocus
                    ? _optionViewModel.ContentTextFocusColor.ArgbInt
                    : _optionViewModel.TextColor.ArgbInt));
            }
        }

        /// <summary>
        /// In the edit list a read-only Dal blocks writes, so selections there never reach the
        /// model. Otherwise the new position is written only if it differs, and Validate runs after
        /// each accepted change.
        /// </summary>
        private void SpinnerView_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isPresentedInEditList && _optionViewModel is { Dal.IsReadOnly: true })
            {
                return;
            }
            if (_optionViewModel != null && _optionViewModel.SelectedIndex != _spinnerView.SelectedItemPosition)
            {
                _optionViewModel.SelectedIndex = _spinnerView.SelectedItemPosition;
                _optionViewModel.Validate();
            }
        }

        /// <summary>
        /// Returns the spinner, not the frame that serves as ItemViewGroup.
        /// </summary>
        public override View GetView()
        {
            return _spinnerView;
        }

        /// <summary>
        /// Detaches both spinner handlers so a later Bind can attach them again.
        /// </summary>
        public override void Unbind()
        {
            base.Unbind();
            _spinnerView.ItemSelected -= SpinnerView_ItemSelected;
            _spinnerView.FocusChange -= SpinnerView_FocusChange;
            _optionViewModel?.UnRegisterAllProperties();
        }
    }

    /// <summary>
    /// Array adapter for the option strings that styles rows by mode and reports drop-down use to
    /// the model.
    /// </summary>
    public class CustomArrayAdapter<T> : ArrayAdapter
    {

        private readonly CardOptionViewModel _optionViewModel;
        private readonly bool _cardPageMode;
        private readonly bool _isPresentedInEditList;

        public CustomArrayAdapter(bool cardPageMode, CardOptionViewModel optionViewModel, Context context, int resource, string[] objects, bool isPresentedInEditList = false)
            : base(context, resource, objects)
        {
            _optionViewModel = optionViewModel;
            _isPresentedInEditList = isPresentedInEditList;
            _cardPageMode = cardPageMode;
        }

        /// <summary>
        /// Styles the closed spinner's view. Card-page mode applies the medium text appearance. The
        /// text color comes from TextColor outside the edit list and from EditableListContentText
        /// inside it.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = base.GetView(position, convertView, parent);

            if (v is TextView textView)
            {
                if (_cardPageMode)
                {
                    AndroidHelper.SetTextAppearance(textView, AndroidHelper.TextAppearance.medium, true);
                }

                textView.SetTextColor(!_isPresentedInEditList
                    ? new Color(_optionViewModel.TextColor.ArgbInt)
                    : new Color(_optionViewModel.EditableListContentText.ArgbInt));

            }

            return v;
        }

        /// <summary>
        /// Drop-down rows are built only while the list is open, so the model is marked focused if
        /// it is not already. Card-page mode also gives each row the medium text appearance.
        /// </summary>
        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            if (!_optionViewModel.HasFocus)
            {
                _optionViewModel.HasFocus = true;
            }

            if (_cardPageMode)
            {
                View v = base.GetDropDownView(position, convertView, parent);

                if (v is TextView textView)
                {
                    AndroidHelper.SetTextAppearance(textView, AndroidHelper.TextAppearance.medium, true);
                }

                return v;
            }

            return base.GetDropDownView(position, convertView, parent);
        }
    }
}
