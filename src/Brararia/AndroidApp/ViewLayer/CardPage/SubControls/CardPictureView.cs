/*
 * Shows a card's picture in an ImageView and keeps it in step with a CardPictureViewModel through
 * property bindings. The constructor fixes the image limits: a capped height, scaling that keeps
 * the aspect ratio anchored to the start, and a small padding. Bind attaches one binding for the
 * bitmap, starts a background bitmap update, and adds one binding for the enabled state. In card
 * page mode it adds a third binding that turns the view model's vertical alignment into layout
 * gravity. Changes to the view go through SetUiValue.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel.Card.Items;
using static EldeNo.Dal.Page.ElementFieldEnums;
using EldeNo.Tools;
using Debug = System.Diagnostics.Debug;
using View = Android.Views.View;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
    public class CardPictureView : CardItemView
    {
        /// <summary>
        /// The only child view; GetView returns it as this item's view.
        /// </summary>
        private readonly ImageView _imageView;
        private readonly bool _cardPageMode;
        /// <summary>
        /// Two density-independent pixels converted to device pixels once per instance and applied
        /// to all four sides.
        /// </summary>
        private readonly int _padding = AndroidHelper.DpToPx(2);

        public CardPictureView(Context context, bool cardPageMode)
        {
            _cardPageMode = cardPageMode;

            _imageView = new ImageView(context);
            // Twelve grid units cap the height; with adjusted bounds, FitStart scales a larger
            // bitmap down to fit while keeping its aspect ratio, aligned to the top-left.
            _imageView.SetMaxHeight(AndroidHelper.Grid_1_0 * 12);
            _imageView.SetScaleType(ImageView.ScaleType.FitStart);
            _imageView.SetAdjustViewBounds(true);

            _imageView.SetPadding(_padding, _padding, _padding, _padding);

            InitItemViews(_imageView);
        }

        public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
        {
            // The edit-list flag is not passed on: the base class always receives false here.
            base.Bind(itemViewModel, false);

            if (itemViewModel is not CardPictureViewModel pictureViewModel)
                return;

            // Checksum of the last bitmap drawn, captured by the binding closure and starting at
            // zero on each Bind call.
            int lastChecksum = 0;
            _imageView.SetBinding("Bitmap",
                new Binding
                {
                    Source = pictureViewModel,
                    CompareValues = false,
                    Path = pictureViewModel.GetName(x => x.Bitmap),
                    SourceValue = () => pictureViewModel.Bitmap,

                    UIValue = (arg1, arg2) =>
                    {
                        // The lambda only acts when the second argument is true; it returns null
                        // in both cases.
                        if (arg2)
                        {
                            this.SetUiValue(() =>
                            {
                                // Skips rebuilding the drawable when the view model's checksum
                                // matches the one last drawn, so repeated notifications for the
                                // same bitmap cost nothing.
                                if (lastChecksum == pictureViewModel.BitmapChecksum)
                                    return;

                                // A null Bitmap clears the image; otherwise the bitmap is wrapped
                                // in a new BitmapDrawable using the view's resources.
                                _imageView.SetImageDrawable(pictureViewModel.Bitmap == null
                                    ? null
                                    : new BitmapDrawable(_imageView.Context.Resources, pictureViewModel.Bitmap));

                                _imageView.SetAdjustViewBounds(true);
                                _imageView.SetScaleType(ImageView.ScaleType.FitStart);
                                lastChecksum = pictureViewModel.BitmapChecksum;
                            });
                        }

                        return null;
                    }
                });


            // Only a picture value with more than one byte starts a background
            // UpdateBitmap(false). This comes after the Bitmap binding is attached, so the
            // resulting Bitmap change has a binding to carry it to the ImageView.
            if (pictureViewModel.PictureValue != null)
            {
                var bitmapBytes = pictureViewModel.PictureValue;
                if (bitmapBytes != null && bitmapBytes.Length > 1)
                {
                    TaskUtil.Run(() => { pictureViewModel.UpdateBitmap(false); });
                }
            }


            // Mirrors the item's IsEnabled onto the ImageView; values that are not bool are
            // ignored.
            this.SetBinding(nameof(CardItemViewModel.IsEnabled),
                new Binding
                {
                    Source = ItemViewModel,
                    CompareValues = false,
                    Path = ItemViewModel.GetName(x => x.IsEnabled),
                    SourceValue = () => ItemViewModel.IsEnabled,

                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2 && arg1 is bool v)
                        {
                            this.SetUiValue(() =>
                            {
                                _imageView.Enabled = v;
                            });
                        }

                        return null;
                    }
                });

            // The alignment binding is attached only in card page mode; otherwise the image keeps
            // its default layout gravity.
            if (_cardPageMode)
            {
                this.SetBinding(nameof(VerticalContentAlignment),
                    new Binding
                    {
                        Path = pictureViewModel.GetName(x => x.VerticalContentAlignment),
                        SourceValue = () => pictureViewModel.VerticalContentAlignment,

                        Source = pictureViewModel,
                        CompareValues = false,

                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2 && arg1 is VerticalContentAlignment newValue)
                            {
                                // Gravity can only be applied when the ImageView already sits in a
                                // LinearLayout and so has LinearLayout parameters; otherwise
                                // nothing changes.
                                if (_imageView.LayoutParameters is LinearLayout.LayoutParams lp)
                                {
                                    // The horizontal alignment serves as the base gravity, and the
                                    // vertical flag is OR-ed into it. For example, a Right value
                                    // with Bottom yields Right | Bottom.
                                    var gravity = pictureViewModel.HorizontalContentAlignment;
                                    switch (newValue)
                                    {
                                        case VerticalContentAlignment.Undefined:
                                            // Undefined leaves the current gravity and height
                                            // untouched.
                                            return null;
                                        case VerticalContentAlignment.Top:
                                            gravity |= Android.Views.GravityFlags.Top;
                                            break;
                                        case VerticalContentAlignment.Center:
                                            gravity |= Android.Views.GravityFlags.Center;
                                            break;
                                        case VerticalContentAlignment.Bottom:
                                            gravity |= Android.Views.GravityFlags.Bottom;
                                            break;
                                    }

                                    this.SetUiValue(() =>
                                    {
                                        // When the grandparent is the row layout tagged
                                        // "LineHorizontalLinearLayout", the row's height and the
                                        // image's maximum height are both set to ImageMaxHeight,
                                        // converted from dp to pixels.
                                        if (_imageView.Parent?.Parent is LinearLayout ll)
                                        {
                                            if (ll.Tag?.ToString() == "LineHorizontalLinearLayout")
                                            {
                                                if (ll.LayoutParameters != null)
                                                {
                                                    ll.LayoutParameters.Height = AndroidHelper.DpToPx(pictureViewModel.ImageMaxHeight);
                                                }
                                                _imageView.SetMaxHeight(AndroidHelper.DpToPx(pictureViewModel.ImageMaxHeight));
                                                _imageView.SetMaxHeight(AndroidHelper.DpToPx(pictureViewModel.ImageMaxHeight));
                                                ll.Invalidate();
                                                ll.RequestLayout();
                                            }
                                        }
                                        // Invalidate and RequestLayout make the changed gravity
                                        // and sizes take effect in the next layout pass.
                                        lp.Gravity = gravity;
                                        _imageView.Invalidate();
                                        _imageView.RequestLayout();
                                    });
                                }
                            }

                            return null;
                        }
                    });
            }
        }

        public override View GetView()
        {
            return _imageView;
        }
    }
}
