/*
 * Base class for views that show one card item, tying Android views to a CardItemViewModel through
 * bindings registered with SetBinding. A subclass builds its views and calls InitItemViews to name
 * the outer group and the control that gets background colors. It may also add the online
 * indicator views. Bind then registers bindings for data freshness, background color and
 * visibility, and subclasses add their own bindings after calling base.Bind. Every binding
 * callback passes its view change to SetUiValue, which queues it on the UI thread, and
 * CardPageMode switches between card-page styling and edit-list styling.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.Tools;
using Java.Util;
using Binding = Brararia.AndroidApp.Extensions.Binding.Binding;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
    /// <summary>
    /// Subclasses must call InitItemViews before Bind, because the background binding writes to
    /// ItemViewControl and falls back to the background captured there.
    /// </summary>
    public abstract class CardItemView
    {
        /// <summary>
        /// Same values as Android's ViewGroup.LayoutParams MatchParent (-1) and WrapContent (-2),
        /// for building layout params in subclasses.
        /// </summary>
        protected const int MATCH_PARENT = -1;
        protected const int WRAP_CONTENT = -2;
        /// <summary>
        /// Background the control had when InitItemViews ran; it is put back, wrapped in a state
        /// list, when the model's background value is not a BrarariaColor.
        /// </summary>
        Drawable _defaultBackground;
        /// <summary>
        /// Returns the view a subclass treats as its main element, which need not be ItemViewGroup.
        /// </summary>
        public abstract View GetView();

        /// <summary>
        /// Outer view of the item; the IsVisible binding shows or hides this whole view.
        /// </summary>
        public View ItemViewGroup { get; private set; }

        /// <summary>
        /// View whose background the BackgroundColor binding replaces; it equals ItemViewGroup when
        /// InitItemViews got no control.
        /// </summary>
        View ItemViewControl { get; set; }

        protected CardItemViewModel ItemViewModel { get; private set; }

        /// <summary>
        /// Registers the bindings shared by all item types. A null model is ignored and leaves any
        /// earlier model in place. Setting isPresentedInEditList drops the online indicator and
        /// takes the background from the edit-list colors.
        /// </summary>
        public virtual void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
        {
            if (itemViewModel == null)
                return;

            ItemViewModel = itemViewModel;
            // The freshness indicator is bound only outside the edit list, and only when
            // AddLeftOnlineFieldIndicatorView and AddRightOnlineFieldIndicatorView have both
            // created their views.
            if (!isPresentedInEditList && LeftOnlineFieldIndicatorView != null && RightOnlineFieldIndicatorView != null)
            {
                this.SetBinding(nameof(CardItemViewModel.DataIsUpToDate),
                    new Binding
                    {
                        Source = itemViewModel,
                        CompareValues = false,
                        Path = itemViewModel.GetName(x => x.DataIsUpToDate),
                        SourceValue = () => itemViewModel.DataIsUpToDate,
                        UIValue = (arg1, arg2) =>
                        {
                            // Acts only when the second callback argument is true and the value is
                            // a bool; green marks up-to-date data and red marks stale data.
                            if (arg2 && arg1 is bool isUpToDate)
                            {
                                SetUiValue(() =>
                                {
                                    Color color = isUpToDate ? Color.Green : Color.Red;

                                    // The indicator goes on the same side as the content.
                                    // Left-aligned content shows the left bar and any other
                                    // alignment shows the right bar. The other bar is set to Gone
                                    // so it takes no space.
                                    if (ItemViewModel.HorizontalContentAlignment == GravityFlags.Left)
                                    {
                                        LeftOnlineFieldIndicatorView.Visibility = ViewStates.Visible;
                                        RightOnlineFieldIndicatorView.Visibility = ViewStates.Gone;
                                        LeftOnlineFieldIndicatorView.SetBackgroundColor(color);
                                    }
                                    else
                                    {
                                        LeftOnlineFieldIndicatorView.Visibility = ViewStates.Gone;
                                        RightOnlineFieldIndicatorView.Visibility = ViewStates.Visible;
                                        RightOnlineFieldIndicatorView.SetBackgroundColor(color);
                                    }
                                });
                            }

                            return null;
                        }
                    }
                );
            }

            // Buttons, sections and web views keep their own background; every other item type
            // gets the background binding.
            if (!(ItemViewModel is CardButtonViewModel || ItemViewModel is CardSectionViewModel || ItemViewModel is CardWebViewViewModel))
            {
                this.SetBinding(nameof(CardItemViewModel.BackgroundColor),
                    new Binding
                    {
                        Source = ItemViewModel,
                        CompareValues = false,
                        Path = ItemViewModel.GetName(x => x.BackgroundColor),
                        SourceValue = () => ItemViewModel.BackgroundColor,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2)
                            {
                                // In the edit list the bound BackgroundColor value is ignored, and
                                // the color depends only on IsEnabled, with the read-only variant
                                // used for disabled items.
                                if (isPresentedInEditList)
                                {
                                    SetUiValue(() =>
                                    {
                                        ItemViewControl.SetBackgroundColor(new Color(ItemViewModel.IsEnabled ? ItemViewModel.EditableListContentBackground.ArgbInt : ItemViewModel.EditableListContentBackgroundReadOnly.ArgbInt));
                                    });
                                }
                                else
                                {
                                    if (arg1 is BrarariaColor backgroundColor)
                                    {
                                        SetUiValue(() =>
                                        {
                                            // Check boxes get a plain color. Other controls get a
                                            // state list so the model's pressed, selected or
                                            // focused colors can still show.
                                            if (ItemViewModel is CardCheckBoxViewModel)
                                            {
                                                ItemViewControl.SetBackgroundColor(new Color(backgroundColor.ArgbInt));
                                            }
                                            else
                                            {
                                                ItemViewControl.Background = BuildBackgroundStateListDrawable(new ColorDrawable(new Color(backgroundColor.ArgbInt)));
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // A null or non-color value restores the background
                                        // captured in InitItemViews, still wrapped with the state
                                        // colors.
                                        SetUiValue(() =>
                                        {
                                            ItemViewControl.Background = BuildBackgroundStateListDrawable(_defaultBackground);
                                        });
                                    }
                                }
                            }

                            return null;
                        }
                    }
                );
            }

            // Visibility is bound only in card-page mode.
            if (CardPageMode)
            {
                this.SetBinding(nameof(CardItemViewModel.IsVisible),
                    new Binding
                    {
                        Source = ItemViewModel,
                        CompareValues = false,
                        Path = ItemViewModel.GetName(x => x.IsVisible),
                        SourceValue = () => ItemViewModel.IsVisible,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2)
                            {
                                if (arg1 is bool isVisible)
                                {
                                    SetUiValue(() =>
                                    {
                                        if (ItemViewGroup != null)
                                        {
                                            ItemViewGroup.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
                                        }
                                    });
                                }
                            }

                            return null;
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Builds a state list with the state-specific colors first and bgColor as the fallback.
        /// StateListDrawable uses the first entry whose states match, so the empty state set is
        /// added last; placed earlier, it would match every state and hide the rest. An option adds
        /// a pressed color and a field adds a selected color, each only when its
        /// ContentBackgroundSelectedColor is not IsFallback. Any item adds a focused color under
        /// the same rule. Example: a field with both colors yields selected, focused, default in
        /// that order, so a selected and focused field shows the selected color.
        /// </summary>
        private StateListDrawable BuildBackgroundStateListDrawable(Drawable bgColor)
        {
            var drawable = new StateListDrawable();

            switch (ItemViewModel)
            {
                case CardOptionViewModel optionViewModel when !optionViewModel.ContentBackgroundSelectedColor.IsFallback:
                    drawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, new ColorDrawable(new Color(optionViewModel.ContentBackgroundSelectedColor.ArgbInt)));
                    break;
                case CardFieldViewModel fieldViewModel when !fieldViewModel.ContentBackgroundSelectedColor.IsFallback:
                    drawable.AddState(new[] { Android.Resource.Attribute.StateSelected }, new ColorDrawable(new Color(fieldViewModel.ContentBackgroundSelectedColor.ArgbInt)));
                    break;
            }

            if (!ItemViewModel.ContentBackgroundFocusColor.IsFallback)
            {
                drawable.AddState(new[] { Android.Resource.Attribute.StateFocused }, new ColorDrawable(new Color(ItemViewModel.ContentBackgroundFocusColor.ArgbInt)));
            }

            drawable.AddState(new int[] { }, bgColor);

            return drawable;
        }

        public string FieldName => ItemViewModel?.FieldName;

        /// <summary>
        /// Registers a binding of this item view (see BindingExtensions).
        /// </summary>
        protected void SetBinding(string controlPropertyRealName, Binding binding)
        {
            BindingExtensions.SetBinding(this, controlPropertyRealName, binding);
        }

        /// <summary>
        /// Stores the group and control views and records the control's current background as the
        /// default. A background set on the control after this call is not captured.
        /// </summary>
        protected void InitItemViews(View group, View control = null)
        {
            ItemViewGroup = group;
            ItemViewControl = control ?? group;
            _defaultBackground = ItemViewControl.Background;
        }

        View LeftOnlineFieldIndicatorView { get; set; }
        View RightOnlineFieldIndicatorView { get; set; }

        /// <summary>
        /// Adds a hidden square view, AndroidHelper.OnlineFieldUpdateIndicatorSize on each side, to
        /// parent. Its position among the children depends on when the subclass calls this.
        /// </summary>
        protected void AddLeftOnlineFieldIndicatorView(ViewGroup parent)
        {
            LeftOnlineFieldIndicatorView = new View(parent.Context)
            {
                Visibility = ViewStates.Gone
            };
            parent.AddView(LeftOnlineFieldIndicatorView,
                new ViewGroup.LayoutParams(AndroidHelper.OnlineFieldUpdateIndicatorSize, AndroidHelper.OnlineFieldUpdateIndicatorSize));
        }

        protected void AddRightOnlineFieldIndicatorView(ViewGroup parent)
        {
            RightOnlineFieldIndicatorView = new View(parent.Context)
            {
                Visibility = ViewStates.Gone
            };
            parent.AddView(RightOnlineFieldIndicatorView,
                new ViewGroup.LayoutParams(AndroidHelper.OnlineFieldUpdateIndicatorSize, AndroidHelper.OnlineFieldUpdateIndicatorSize));
        }

        /// <summary>
        /// Binds the model's text styling onto textView. The text color is bound in both modes, but
        /// outside card-page mode the edit-list text color replaces the model's own color. Font
        /// style, alignment and size are bound only in card-page mode.
        /// </summary>
        internal void BindTextViewStyles(TextView textView, int defaultFontSize)
        {
            defaultFontSize = AndroidHelper.EditText_TextSize;
            textView.SetBinding(nameof(CardItemViewModel.TextColor),
                new Binding
                {
                    Source = ItemViewModel,
                    CompareValues = false,
                    Path = ItemViewModel.GetName(x => x.TextColor),
                    SourceValue = () => ItemViewModel.TextColor,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2)
                        {
                            var textColor = arg1 as BrarariaColor;

                            // A null color leaves the current text color unchanged, in either
                            // mode.
                            if (textColor != null)
                            {
                                SetUiValue(() =>
                                {
                                    textView.SetTextColor(CardPageMode ? new Color(textColor.ArgbInt) : new Color(ItemViewModel.EditableListContentText.ArgbInt));
                                });
                            }
                        }

                        return null;
                    }
                });

            if (!CardPageMode)
            {
                return;
            }
            textView.SetBinding(nameof(CardItemViewModel.FontStyle),
                new Binding
                {
                    Source = ItemViewModel,
                    CompareValues = false,
                    Path = ItemViewModel.GetName(x => x.FontStyle),
                    SourceValue = () => ItemViewModel.FontStyle,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2)
                        {
                            if (arg1 is TypefaceStyle fontStyle)
                            {
                                SetUiValue(() =>
                                {
                                    // A null typeface applies the style to the default font
                                    // family.
                                    textView.SetTypeface(null, fontStyle);
                                });
                            }
                        }

                        return null;
                    }
                });

            textView.SetBinding(nameof(CardItemViewModel.HorizontalContentAlignment),
                new Binding
                {
                    Source = ItemViewModel,
                    CompareValues = false,
                    Path = ItemViewModel.GetName(x => x.HorizontalContentAlignment),
                    SourceValue = () => ItemViewModel.HorizontalContentAlignment,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2)
                        {
                            if (arg1 is GravityFlags horizontalContentAlignment)
                            {
                                SetUiValue(() =>
                                {
                                    textView.Gravity = horizontalContentAlignment;
                                });
                            }
                        }

                        return null;
                    }
                });

            textView.SetBinding(nameof(CardItemViewModel.FontSize),
                new Binding
                {
                    Source = ItemViewModel,
                    CompareValues = false,
                    Path = ItemViewModel.GetName(x => x.FontSize),
                    SourceValue = () => ItemViewModel.FontSize,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2)
                        {
                            if (arg1 is int fontSize)
                            {
                                SetUiValue(() =>
                                {
                                    // The result of AndroidHelper.CalculateFontSize is applied as
                                    // raw pixels, not as scaled points.
                                    textView.SetTextSize(ComplexUnitType.Px, AndroidHelper.CalculateFontSize(fontSize, defaultFontSize, false));
                                });
                            }
                        }
                        return null;
                    }
                });
        }

        /// <summary>
        /// Runs a view update on the UI thread. Updates are dropped while no model has been bound.
        /// The check is repeated inside the queued action, since that action runs later than the
        /// call.
        /// </summary>
        internal void SetUiValue(Action setValueAction)
        {
            if (ItemViewModel == null)
            {
                return;
            }
            ThreadingUtil.RunOnUiThread(() =>
            {
                if (ItemViewModel == null)
                {
                    return;
                }
                setValueAction();
            });
        }

        /// <summary>
        /// Clears the property registrations on the bound model; the model reference itself is
        /// kept.
        /// </summary>
        public virtual void Unbind()
        {
            ItemViewModel?.UnRegisterAllProperties();
        }

        /// <summary>
        /// In the edit list a plain focus request is used. Elsewhere RequestFocusFromTouch is
        /// tried, and if the view still lacks focus the delayed retries start.
        /// </summary>
        protected void SetVisibleFocus(View view, bool isPresentedInEditList)
        {
            DebugUtil.Log("CardItemView->SetVisibleFocus called");
            if (isPresentedInEditList)
            {
                view.RequestFocus();
            }
            else
            {
                view.RequestFocusFromTouch();
                if (!view.HasFocus)
                {
                    DebugUtil.Log("CardItemView->SetVisibleFocus call, RequestFocusFromTouchWithDelay");
                    RequestFocusFromTouchWithDelay(view);
                }
                else
                {
                    DebugUtil.Log("CardItemView->SetVisibleFocus call, has already focus");
                }
            }
        }

        /// <summary>
        /// Retries focus with growing delays. currentTry is increased before the check, so calls
        /// with 0 to 4 schedule attempts after 50, 100, 150, 200 and 250 ms, and the call with 5
        /// stops. That gives at most five retries, 750 ms of delay in total. Each attempt schedules
        /// the next only if focus was still not gained.
        /// </summary>
        void RequestFocusFromTouchWithDelay(View view, int currentTry = 0)
        {
            DebugUtil.Log($"CardItemView->RequestFocusFromTouchWithDelay, try to RequestFocusFromTouch, currentTry:{currentTry}");
            if (++currentTry > 5)
            {
                return;
            }
            view.PostDelayed(() =>
            {
                view.RequestFocusFromTouch();
                if (!view.HasFocus)
                {
                    DebugUtil.Log($"CardItemView->RequestFocusFromTouchWithDelay, retry to RequestFocusFromTouch, currentTry:{currentTry}");
                    RequestFocusFromTouchWithDelay(view, currentTry);
                }
            }, 50 * currentTry);
        }

        /// <summary>
        /// Subclasses set this in their constructor. Bind and BindTextViewStyles read it, so it
        /// must be set before they run. It defaults to card-page mode.
        /// </summary>
        protected bool CardPageMode = true;
    }
}
