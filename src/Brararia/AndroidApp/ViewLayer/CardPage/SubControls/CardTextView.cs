/*
 * Provides the editor for a single text field on a card. The constructor builds a horizontal row
 * containing optional online-field indicators, the edit field, an undo button that starts hidden
 * and, in card-page mode only, an assist button. Bind connects the edit field's events and several
 * property bindings to a CardTextViewModel. Text reaches the field through the TextValue binding,
 * and user edits go back through EditText_TextChanged, which is detached while the binding writes.
 * Unbind removes the handlers and click bindings and clears the view model. CardPageMode changes
 * styling, the IME action, how the enabled state is applied and whether the assist button exists.
 */
using System;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.CardPage.SubControls.ControlOverrides;
using Brararia.AndroidApp.ViewLayer.SpecialViews;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.ImportedCode;
using EldeNo.Tools;
using EldeNo.Translation;
using Java.Lang;
using String = Java.Lang.String;
using Color = EldeNo.ComplexDataTypes.BrarariaColor;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
    public class CardTextView : CardItemView
    {
        /// <summary>
        /// The edit field holding the value. GetView returns it, and every handler below reads or
        /// writes its Text.
        /// </summary>
        public readonly CustomEditText _editText;
        private readonly ImageButton _undoButton;
        /// <summary>
        /// Created in each Bind and released in Unbind.
        /// </summary>
        private ViewClickCommandBindingWithAvoidDoubleClick _undoButtonClickBinding;

        /// <summary>
        /// Only created in card-page mode and null otherwise, which is why every use checks for
        /// null.
        /// </summary>
        private readonly ImageButton _uriButton;
        private ViewClickCommandBindingWithAvoidDoubleClick _uriButtonClickBinding;

        /// <summary>
        /// Both separators are read once from the current number format. They are used to strip
        /// grouping separators on focus and to turn them into decimal separators while typing
        /// numbers.
        /// </summary>
        private readonly string _decimalSeparator;
        private readonly string _groupingSeparator;
        /// <summary>
        /// Set in Bind only when the item is a CardTextViewModel. It is null before binding and
        /// after Unbind, and the event handlers return early in that case.
        /// </summary>
        private CardTextViewModel _textViewModel;
        private readonly Context _context;

        /// <summary>
        /// Normalizes line endings in inserted text: each \r\n, lone \r or lone \n becomes \r\n.
        /// For example, "a\nb\rc" turns into "a\r\nb\r\nc". The returned sequence replaces the
        /// inserted range.
        /// </summary>
        public class CrlfInputFilter : Java.Lang.Object, IInputFilter
        {
            public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
            {
                // The "\r\n?" alternative is tried first, so an existing \r\n matches as one unit
                // and is not doubled into \r\n\r\n.
                return new String(System.Text.RegularExpressions.Regex.Replace(source.SubSequenceFormatted(start, end).ToString(), @"\r\n?|\n", "\r\n"));
            }
        }

        /// <summary>
        /// Layout parameters follow Android's convention, where -1 means match parent and -2 means
        /// wrap content. The edit field gets width 0 with weight 1, so it fills whatever width the
        /// indicators and buttons leave.
        /// </summary>
        public CardTextView(Context context, ViewManager viewManager, bool showOnlineFieldIndicator, bool cardPageMode) {
            this._context = context;
            CardPageMode = cardPageMode;
            var numberFormatInfo = DataBaseTranslation.GetCurrentNumberFormatInfo();
            _decimalSeparator = numberFormatInfo.NumberDecimalSeparator;
            _groupingSeparator = numberFormatInfo.NumberGroupSeparator;

            var itemViewGroup = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            {
                // The indicators are added before and after the edit field, so the order of the
                // AddView calls sets their positions in the row.
                if (showOnlineFieldIndicator)
                    AddLeftOnlineFieldIndicatorView(itemViewGroup);

                _editText = viewManager.AddView(new CustomEditText(context), itemViewGroup, new LinearLayout.LayoutParams(0, -2, 1f));

                if (showOnlineFieldIndicator)
                    AddRightOnlineFieldIndicatorView(itemViewGroup);

                if (cardPageMode)
                    AndroidHelper.SetDefaultInputFieldPaddings(_editText);

                _editText.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;

                if (!cardPageMode)
                    _editText.Background = new ColorDrawable(global::Android.Graphics.Color.White);

                // The undo button starts Gone and only the IsDirty binding in Bind shows it. Its
                // height is Grid_2_5 in card-page mode and match parent otherwise.
                _undoButton = viewManager.AddView(new ImageButton(context) { Visibility = ViewStates.Gone }, itemViewGroup, new LinearLayout.LayoutParams(-2, cardPageMode ? AndroidHelper.Grid_2_5 : -1) { Gravity = GravityFlags.CenterVertical });

                // Outside card-page mode the edit field has a white background, so the icon is
                // drawn with the constant white instead of the platform foreground colour.
                var backgroundColor = CardPageMode ? PlatformVariables.ForegroundColor : Color.ConstWhite;

                _undoButton.SetImageDrawable(AndroidHelper.GetIconDrawable(itemViewGroup.Context, new BrarariaIcon("undo", cardPageMode ? AndroidHelper.Grid_1_5 : AndroidHelper.DefaultGrid_1_5, backgroundColor)));
                AndroidHelper.SetItemBackgroundSelectable(_undoButton);
             
                if (CardPageMode)
                {
                    _uriButton = viewManager.AddView(new ImageButton(context), itemViewGroup, new LinearLayout.LayoutParams(-2, -2) { LeftMargin = AndroidHelper.Grid_1_0 });
                    AndroidHelper.SetItemBackgroundSelectable(_uriButton);
                }
                
                InitItemViews(itemViewGroup, _editText);

                // Outside card-page mode the keyboard offers a Next action, which
                // EditText_EditorAction treats like Enter and answers with SelectNextField.
                if (cardPageMode)
                    _editText.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
                else
                    _editText.ExtendImeOptionsWithNoExtractUiAndNoFullscreen(ImeAction.Next);
            }
        }

        /// <summary>
        /// Attached only outside card-page mode. It puts the whole text on the clipboard as plain
        /// text, using the text itself as the clip label, and shows a toast.
        /// </summary>
        void EditText_LongClick(object sender, View.LongClickEventArgs e)
        {
            var clipboard = (ClipboardManager)_context.GetSystemService(Context.ClipboardService);
            clipboard?.SetPrimaryClip(ClipData.NewPlainText(_editText.Text, _editText.Text));
            Toast.MakeText(_context, "Copied to clipboard", ToastLength.Long)?.Show();
        }

        /// <summary>
        /// For single-line fields, a text containing the two-character sequence backslash-n has
        /// that sequence removed. The cursor then moves to the end and the editor-action handler
        /// runs as if Go were pressed. In every case the assist button's colour is then refreshed
        /// from the current text.
        /// </summary>
        void EditTextOnAfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (_textViewModel is null || sender is not CustomEditText editText)
                return;

            if (!_textViewModel.AllowMultiline && !string.IsNullOrEmpty(editText.Text) && editText.Text.Contains("\\n"))
            {
                editText.Text = editText.Text.Replace("\\n", "");
                editText.SetFocusToTheEndOfText();
                // The synthetic Go action falls into the first branch of EditText_EditorAction, so
                // focus moves on through SelectNextField.
                EditText_EditorAction(sender, new TextView.EditorActionEventArgs(false, ImeAction.Go, null));
            }
                
            SetColorUriButton(editText.Text);
        }

        /// <summary>
        /// Enter on a single-line field, or a Go, Done or Next action, calls SelfFocusOnEnter,
        /// whose result decides whether the event is consumed, and then always calls
        /// SelectNextField. A newline key label on a dirty single-line field is consumed and
        /// triggers Validate instead. Any other action is left unhandled for the platform's default
        /// processing.
        /// </summary>
        void EditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (_textViewModel is null)
            {
                e.Handled = false;
                return;
            }

            if ((e.Event?.KeyCode == Keycode.Enter && !_textViewModel.AllowMultiline) || e.ActionId == ImeAction.Go || e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
            {
                if (_textViewModel.SelfFocusOnEnter())
                    e.Handled = true;
                _textViewModel.SelectNextField();
            }
            else if (e.Event?.DisplayLabel == '\n' && !_textViewModel.AllowMultiline && _textViewModel.IsDirty)
            {
                e.Handled = true;
                _textViewModel.Validate();
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// In card-page mode the field's focus is copied into the view model's HasFocus only when
        /// the two differ. This keeps the HasFocus binding from being re-triggered by a value it
        /// already holds.
        /// </summary>
        void EditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // The view model is captured locally, so the delayed callback still uses the model
            // bound when focus arrived, even if Unbind clears the field before it runs.
            var viewModel = _textViewModel;

            if (CardPageMode && _textViewModel != null && _editText.HasFocus != _textViewModel.HasFocus)
                _textViewModel.HasFocus = _editText.HasFocus;

            if (viewModel is null || !e.HasFocus)
                return;

            // The remaining steps only run when focus is gained. DeleteOnFocus empties the field;
            // otherwise numeric text loses its grouping separators, so "1.234,5" with "." as the
            // grouping separator becomes "1234,5".
            if (viewModel.DeleteOnFocus)
            {
                _editText.Text = "";
            }
            else
            {
                if (viewModel.IsNumeric && _editText.Text != null)
                    _editText.Text = _editText.Text.Replace(_groupingSeparator, "");

                // The selection is applied 20 ms later, after the current focus event has
                // finished. It either selects everything or places the cursor after the last
                // character.
                _editText.PostDelayed(() =>
                {
                    if (viewModel.AutoSelectOnFocus)
                        _editText.SelectAll();
                    else if (!string.IsNullOrEmpty(_editText.Text))
                        _editText.SetSelection(_editText.Text.Length);
                },20);
            }
        }

        /// <summary>
        /// On phones, a hidden caption is shown as the hint instead. For any item that is not a
        /// CardTextViewModel, only the base binding and this hint are applied.
        /// </summary>
        public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
        {
            base.Bind(itemViewModel, isPresentedInEditList);

            if (!AndroidHelper.IsTablet)
            {
                if (!itemViewModel.IsCaptionVisible)
                    _editText.Hint = itemViewModel.Caption;            
            }
            
            if (itemViewModel is not CardTextViewModel textViewModel)
                return;
            _textViewModel = textViewModel;

            // Unbind removes these subscriptions. TextChanged is not attached here but inside the
            // TextValue binding callback below, after the first value has been written.
            _editText.FocusChange += EditText_FocusChange;
            _editText.EditorAction += EditText_EditorAction;
            _editText.AfterTextChanged += EditTextOnAfterTextChanged;
            if (!CardPageMode) {
                _editText.LongClick += EditText_LongClick; }

            // Numeric fields accept digits, '.', ',', '-' and '+', so either separator can be
            // typed whatever the locale.
            if (_textViewModel.IsNumeric)
            {
                _editText.KeyListener = DigitsKeyListener.GetInstance("0123456798.,-+");
            }
            else
            {
                _editText.InputType = _textViewModel.AllowMultiline ? InputTypes.ClassText | InputTypes.TextFlagMultiLine | InputTypes.TextFlagNoSuggestions : InputTypes.TextFlagNoSuggestions;

                if (itemViewModel is CardTextViewModel cardTextViewModel)
                {
                    // A MaxFieldLength of 0 means no limit. A positive value installs a length
                    // filter, and the CRLF filter is only used for unlimited multiline fields.
                    if (cardTextViewModel.MaxFieldLength != 0)
                        _editText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(cardTextViewModel.MaxFieldLength) });

                    if (cardTextViewModel.InputWithCapitalLetters)
                        _editText.InputType = InputTypes.TextFlagCapSentences | InputTypes.TextFlagNoSuggestions;

                    if (cardTextViewModel.MaxFieldLength == 0 && cardTextViewModel.AllowMultiline)
                        _editText.SetFilters(new IInputFilter[]
                            { new CrlfInputFilter() });

                }
            }
            
            // When the callback receives a bool and its second argument is true, the undo button
            // is shown while the value is dirty and hidden otherwise.
            SetBinding(nameof(_textViewModel.IsDirty),
                       new Binding()
                       {
                           Source = _textViewModel,
                           CompareValues = false,
                           Path = _textViewModel.GetName(x => x.IsDirty),
                           SourceValue = () => _textViewModel.IsDirty,
                           UIValue = (arg1, arg2) =>
                               {
                                   if (arg2 && arg1 is bool val)
                                   {
                                       SetUiValue(() =>
                                           {
                                               _undoButton.Visibility = val ? ViewStates.Visible : ViewStates.Gone;
                                           });
                                   }

                                   return null;
                               }
                       });

            // True focuses the field through SetVisibleFocus, passing whether it sits in an edit
            // list, and false clears focus. The callback returns the field's actual focus state.
            // Together with EditText_FocusChange this keeps view and model focus in step.
            SetBinding(nameof(_textViewModel.HasFocus),
                       new Binding()
                       {
                           Source = _textViewModel,
                           Path = _textViewModel.GetName(x => x.HasFocus),
                           SourceValue = () => _textViewModel.HasFocus,
                           CompareValues = false,
                           UIValue = (arg1, arg2) =>
                               {
                                   if (arg2 && arg1 is bool val)
                                   {
                                       SetUiValue(() =>
                                           {
                                               if (val)
                                                   SetVisibleFocus(_editText, isPresentedInEditList);
                                               else 
                                                    _editText.ClearFocus();
                                           });
                                   }
                                   
                                   return _editText.HasFocus;
                               }
                       });

            // Visibility first follows Icon. The colour-picker block further down runs afterwards,
            // so it overrides both the icon and the visibility, even when Icon is null.
            if (_uriButton != null)
            {
                if (_textViewModel.Icon is null)
                    _uriButton.Visibility = ViewStates.Gone;
                else
                {
                    _uriButton.Visibility = ViewStates.Visible;
                    _uriButton.SetImageDrawable(AndroidHelper.GetIconDrawable(ItemViewGroup.Context, new BrarariaIcon(_textViewModel.Icon, AndroidHelper.Grid_1_5, _textViewModel.AssistButtonIcon)));
                }

                // A click opens the colour picker for colour fields; otherwise it runs
                // LaunchUriCommand, but only when that command exists and can execute.
                _uriButtonClickBinding = new ViewClickCommandBindingWithAvoidDoubleClick(_uriButton,
                    () =>
                    {
                        if (_textViewModel.IsColorPicker)
                        {
                            new ColorPicker(_context, _textViewModel).OpenColorPicker();
                        }
                        else if (_textViewModel.LaunchUriCommand?.CanExecute(null) == true)
                        {
                            _textViewModel.LaunchUriCommand.Execute(null);
                        }
                    });

                if (_textViewModel.IsColorPicker)
                {
                    _uriButton.Visibility = ViewStates.Visible;
                    _uriButton.SetImageDrawable(AndroidHelper.GetIconDrawable(ItemViewGroup.Context, new BrarariaIcon("no", AndroidHelper.Grid_1_5, PlatformVariables.ForegroundColor)));
                }
            }

            // The undo button runs the view model's Reset command only when it exists and can
            // execute.
            _undoButtonClickBinding = new ViewClickCommandBindingWithAvoidDoubleClick(_undoButton, () =>
                                                                           {
                                                                               if (_textViewModel.Reset?.CanExecute(null) == true)
                                                                                   _textViewModel.Reset.Execute(null);
                                                                           });

            // TextChanged is detached while the value is written, so the programmatic update is
            // not sent back into TextValue. The field is only rewritten when its text differs from
            // the new value.
            SetBinding(nameof(_textViewModel.TextValue),
                       new Binding()
                           {
                               Source = _textViewModel,
                               CompareValues = false,
                               Path = _textViewModel.GetName(x => x.TextValue),
                               SourceValue = () => _textViewModel.TextValue,
                               UIValue = (arg1, arg2) =>
                                   {
                                       if (arg2 && arg1 is string val)
                                       {
                                           SetUiValue(() =>
                                               {
                                                   _editText.TextChanged -= EditText_TextChanged;
                                                   if (_editText.Text != val)
                                                   {
                                                       // When the text keeps its length and the cursor is a
                                                       // collapsed caret after position 0, the caret
                                                       // position is restored. For example, typing "1.2"
                                                       // with "." grouping and "," decimal makes
                                                       // EditText_TextChanged store "1,2", and that
                                                       // same-length write keeps the caret at 3.
                                                       var selStart = _editText.SelectionStart;
                                                       var selEnd = _editText.SelectionEnd;

                                                       // Directly set new value without rebinding due to focus problems
                                                       if (_editText.Text != null && _editText != null  &&
                                                           _editText.Text.Length == val.Length &&
                                                           selStart == selEnd && selStart > 0)
                                                       {
                                                           _editText.Text = val;
                                                           _editText.SetSelection(selStart, selEnd);
                                                       }
                                                       else
                                                       {
                                                           _editText.Text = val;
                                                       }

                                                       SetColorUriButton(val);
                                                   }

                                                   _editText.TextChanged += EditText_TextChanged;
                                               });
                                       }

                                       return null;
                                   }
                           });

            BindTextViewStyles(_editText, AndroidHelper.EditText_TextSize);

            if (CardPageMode)
            {
                // When the enabled state actually changes, TextColor is re-notified so the colour
                // binding can re-evaluate for the new state.
                SetBinding(nameof(ItemViewModel.IsEnabled),
                           new Binding()
                               {
                                   Source = ItemViewModel,
                                   CompareValues = false,
                                   Path = ItemViewModel.GetName(x => x.IsEnabled),
                                   SourceValue = () => ItemViewModel.IsEnabled,
                                   UIValue = (arg1, arg2) =>
                                       {
                                           if (arg2 && arg1 is bool val)
                                           {
                                               SetUiValue(() =>
                                                   {
                                                       var oldValue = _editText.Enabled;
                                                       _editText.Enabled = val;
                                                       if (oldValue != val)
                                                           ItemViewModel.NotifyPropertyChanged(nameof(_textViewModel
                                                               .TextColor));
                                                   });

                                           }

                                           return null;
                                       }
                               });

                if (_textViewModel.AllowMultiline)
                    _editText.SetBinding(_textViewModel, this);
            }
            else
            {
                // Outside card-page mode, a disabled field loses its key listener instead of being
                // disabled. The listener captured here, which is the digits listener for numeric
                // fields, is restored when the field is enabled again.
                var keyListener = _editText.KeyListener;
                SetBinding(nameof(_textViewModel.IsEnabled),
                           new Binding()
                               {
                                   Source = _textViewModel,
                                   CompareValues = false,
                                   Path = _textViewModel.GetName(x => x.IsEnabled),
                                   SourceValue = () => _textViewModel.IsEnabled,
                                   UIValue = (arg1, arg2) =>
                                       {
                                           if (arg2 && arg1 is bool val)
                                           {
                                               SetUiValue(() =>
                                                   {
                                                       _editText.KeyListener =
                                                           val ? keyListener : null;
                                                   });

                                           }

                                           return null;
                                       }
                               });
            }

            // A single empty state set matches every view state, so the tint is the same whether
            // the button is pressed or not. It uses the focus text colour in card-page mode and
            // the edit-list text colour otherwise.
            if (_undoButton != null)
                _undoButton.ImageTintList = new global::Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { new global::Android.Graphics.Color(CardPageMode ? _textViewModel.ContentTextFocusColor.ArgbInt : _textViewModel.EditableListContentText.ArgbInt) });
        }

        /// <summary>
        /// Only acts for colour-picker fields that have an assist button. The text is converted
        /// with FromHex twice: with ConstRed for the icon tint and with ConstWhite for the button
        /// background.
        /// </summary>
        private void SetColorUriButton(string val)
        {
            if (_textViewModel.IsColorPicker && _uriButton != null)
            {
                _uriButton.ImageTintList = new global::Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { new global::Android.Graphics.Color(Color.FromHex(val, Color.ConstRed)  .ArgbInt) });
                _uriButton.Background = new ColorDrawable(new global::Android.Graphics.Color(Color.FromHex(val, Color.ConstWhite).ArgbInt));
            }
        }

        /// <summary>
        /// Pushes user edits into TextValue, and runs only while attached by the TextValue binding.
        /// For focused numeric fields, grouping separators become decimal separators before
        /// storing.
        /// </summary>
        private void EditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            var newText = _editText.Text;

            if (newText is null)
                return;
            
            //  Ersetze noch vorhandene Tausender-Trennzeichen, wenn das Feld den Fokus hat, ...
            if (_textViewModel.IsNumeric && _editText.HasFocus && newText.Contains(_groupingSeparator))
                newText = newText.Replace(_groupingSeparator, _decimalSeparator);

            // Text longer than a positive MaxFieldLength is not stored. Reassigning the old value
            // makes the TextValue binding write it back into the field, so with a limit of 5 a
            // sixth character is undone.
            if (_textViewModel.MaxFieldLength > 0 && newText.Length > _textViewModel.MaxFieldLength)
            {
                _textViewModel.TextValue = _textViewModel.TextValue; //Refresh the UI value
                return;
            }

            _textViewModel.TextValue = newText;
        }

        /// <summary>
        /// Base unbinding runs first. Removing LongClick is harmless when it was never attached,
        /// because removing an absent delegate does nothing. Clearing the view model makes any late
        /// callback return early.
        /// </summary>
        public override void Unbind()
        {
            base.Unbind();

            _editText.TextChanged -= EditText_TextChanged;
            _editText.FocusChange -= EditText_FocusChange;
            _editText.EditorAction -= EditText_EditorAction;
            _editText.AfterTextChanged -= EditTextOnAfterTextChanged;
            _editText.LongClick -= EditText_LongClick;


            _uriButtonClickBinding?.Unbind(_uriButton);
            _undoButtonClickBinding?.Unbind(_undoButton);

            _textViewModel = null;
        }

        /// <summary>
        /// Returns the edit field itself rather than the row that contains it.
        /// </summary>
        public override View GetView() => _editText;
    }
}
