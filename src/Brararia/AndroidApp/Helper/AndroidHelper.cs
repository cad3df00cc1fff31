/*
 * Provides shared Android UI and device helpers: dp and pixel sizes scaled by the app-wide zoom
 * percentage, text and padding setup, tinted icon bitmaps, date and time dialogs, and intents that
 * hand files to mail, camera and plugin apps. Almost every size goes through DpToPx, which
 * multiplies by display density and, unless told not to, by App.GlobalZoomFactor divided by 100.
 * Icons are decoded from assets, tinted, and kept in BitmapCache under the icon id. The
 * file-sharing methods use a "sharedfiles" folder under the app files directory. SendMail empties
 * that folder before copying attachments into it, so files written there earlier by TakePicture or
 * the plugin start are deleted too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Widgets;
using Brararia.AppTranslation;
using AndroidX.Core.Content;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.ImportedCode;
using Java.Lang;
using Java.Lang.Reflect;
using Java.Net;
using Console = System.Console;
using Exception = System.Exception;
using File = Java.IO.File;
using Icon = EldeNo.ImportedCode.Icon;
using IOException = Java.IO.IOException;
using Math = System.Math;
using Object = Java.Lang.Object;
using String = Java.Lang.String;
using Uri = Android.Net.Uri;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Holds only static members, which lets the methods taking "this" act as extension methods.
    /// Most sizes are properties, so each read recomputes the value from the zoom factor in effect
    /// at that moment.
    /// </summary>
    public static class AndroidHelper
    {
        #region global paddings and margins

        /// <summary>
        /// Used for table control borders. Always round up
        /// </summary>
        public static int BorderWidth => DpToPx(1);

        #region common grids

        /// <summary>
        /// Each grid comes in two forms: the Default* variant ignores the zoom factor and the plain
        /// one applies it. The trailing number is the dp input, not the result. With density 2 and
        /// zoom 125, Grid_0_5 is 8*2*1.25 = 20 px, while DefaultGrid_0_5 is 16 px.
        /// </summary>
        public static int DefaultGrid_0_2_5 => DpToPx(4, false); //4
        public static int Grid_0_2_5 => DpToPx(4); //4

        public static int DefaultGrid_0_5 => DpToPx(8, false); //8
        public static int Grid_0_5 => DpToPx(8); //8

        public static int DefaultGrid_1_0 => DpToPx(16, false); //16
        public static int Grid_1_0 => DpToPx(16); //16

        public static int DefaultGrid_1_5 => DpToPx(24, false); //24
        public static int Grid_1_5 => DpToPx(24); //24

        public static int DefaultGrid_2_0 => DpToPx(32, false); //32
        public static int Grid_2_0 => DpToPx(32); //32

        public static int DefaultGrid_2_5 => DpToPx(40, false); //40
        public static int Grid_2_5 => DpToPx(40); //40

        public static int DefaultGrid_3_0 => DpToPx(48, false); //48
        public static int Grid_3_0 => DpToPx(48); //48

        #endregion common grids

        #region common text sizes

        /// <summary>
        /// Text sizes are returned in pixels, so callers must set them with ComplexUnitType.Px;
        /// passing them as sp would apply density a second time.
        /// </summary>
        public static int DefaultEditText_TextSize => DpToPx(18, false); //18
        public static int DefaultListControlTextSize => DpToPx(18); //18
        public static int DefaultListHeaderControlTextSize => DpToPx(16); //16
        public static int EditText_TextSize => DpToPx(18); //18
        public static int Default_Section_TextSize => DpToPx(24); //24
        public static int Caption_TextSize => DpToPx(14); //14
        public static int DefaultCaption_TextSize => DpToPx(14, false); //14
        public static int Default_Button_TextSize => DpToPx(14); //14

        #endregion common text sizes

        /// <summary>
        /// This is a field, not a property, so it is computed once when the class is first used and
        /// does not follow later zoom changes.
        /// </summary>
        public static int List_Table_Column_Margin = DpToPx(8);

        public static int ToolbarEvelation => DpToPx(4);
        public static int BottomBarEvelation => DpToPx(16);

        public static int OnlineFieldUpdateIndicatorSize => DpToPx(4);

        /// <summary>
        /// Small margin used on the left and right of table layout items at the designer
        /// </summary>
        public static int TableLayoutCellSpaceHolderSize => DpToPx(4);

        #endregion global paddings and margins

        #region main menu

        public static int main_menu_header_padding => DpToPx(20);

        public static int main_menu_cell_padding => DpToPx(20);

        public static int main_menu_cell_half_spacing => DpToPx(5);

        public static int main_menu_cell_size => DpToPx(200);

        public static int main_menu_header_size => DpToPx(100);

        public static int main_menu_cell_text_size => DpToPx(19);

        public static int main_menu_header_text_size => DpToPx(26);

        #endregion main menu

        #region login

        /// <summary>
        /// The login page width to be used depending on the zoom factor
        /// </summary>
        public static int login_page_logo_width => DpToPx(390);

        public static int DefaultLogin_page_logo_width => DpToPx(390, false);

        #endregion login

        #region setting up view stuff

        /// <summary>
        /// Converts the stored zoom percentage into a multiplier, for example 125 becomes 1.25 and
        /// 100 becomes 1.0.
        /// </summary>
        public static float CalculateGlobalZoomFactor()
        {
            return App.GlobalZoomFactor / 100f;
        }

        public enum TextAppearance
        {
            small,
            medium,
            large,
            SubMenuHeading,
            MainMenu
        }

        /// <summary>
        /// Applies a platform text style, then optionally rescales the size the style set. Because
        /// the style resets the size first, calling this twice does not compound the zoom.
        /// </summary>
        public static void SetTextAppearance(this TextView view, TextAppearance appearance, bool allowZoomFactor = true)
        {
            int appearanceId = Android.Resource.Style.TextAppearanceMedium;

            // SubMenuHeading shares the small style and MainMenu shares the medium style. Any
            // other value keeps the medium default set above.
            switch (appearance)
            {
                case TextAppearance.small:
                case TextAppearance.SubMenuHeading:
                    appearanceId = Android.Resource.Style.TextAppearanceSmall;
                    break;

                case TextAppearance.medium:
                case TextAppearance.MainMenu:
                    appearanceId = Android.Resource.Style.TextAppearanceMedium;
                    break;

                case TextAppearance.large:
                    appearanceId = Android.Resource.Style.TextAppearanceLarge;
                    break;
            }

            // API 23 added the overload without a Context; older devices need the deprecated
            // overload that takes one.
            if (SdkLevel >= 23)
            {
                view.SetTextAppearance(appearanceId);
            }
            else
            {
                // ReSharper disable once MethodSupportsCancellation
                // ReSharper disable once UseConfigureAwait
                view.SetTextAppearance(view.Context, appearanceId);
            }

            if (allowZoomFactor && App.GlobalZoomFactor != 100)
            {
                // TextSize is already in pixels after the style is applied, so it is multiplied
                // directly. A medium size of 36 px at zoom 120 becomes 43.2 px.
                view.SetTextSize(ComplexUnitType.Px, view.TextSize * CalculateGlobalZoomFactor());
            }
        }

        public static void SetItemBackgroundSelectable(this View view)
        {
            TypedValue outValue = new TypedValue();
            // Resolving with resolveRefs true follows the theme attribute to a concrete drawable,
            // so ResourceId can be passed straight to SetBackgroundResource.
            view.Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, outValue, true);
            view.SetBackgroundResource(outValue.ResourceId);
        }

        /// <summary>
        /// All eight corner radii are zero, which gives square corners. The stroke width is
        /// BorderWidth, so it grows with the zoom factor.
        /// </summary>
        public static GradientDrawable BuildFocusBorder(int backgroundColor, int borderColor)
        {
            GradientDrawable borderGradient = new GradientDrawable();
            borderGradient.SetShape(ShapeType.Rectangle);
            borderGradient.SetCornerRadii(new float[] { 0, 0, 0, 0, 0, 0, 0, 0 });
            borderGradient.SetColor(backgroundColor);
            borderGradient.SetStroke(BorderWidth, new Color(borderColor));
            return borderGradient;
        }

        public static void SetDefaultInputFieldPaddings(params View[] views)
        {
            foreach (View view in views)
            {
                // Spinners get a 9 dp left padding instead of 16 dp, and the right side always
                // uses Grid_1_0. With density 2 and zoom 100, a spinner gets (18, 18, 32, 18) px.
                view.SetPadding(view is Spinner ? DpToPx(9) : DpToPx(16), DpToPx(9), Grid_1_0, DpToPx(9));
            }
        }

        public static void SetDefaultInputFieldPaddingsWithoutScaling(params View[] views)
        {
            foreach (View view in views)
            {
                // Same layout as SetDefaultInputFieldPaddings but computed without the zoom
                // factor.
                view.SetPadding(view is Spinner ? DpToPx(9, false) : DpToPx(16, false), DpToPx(9, false), DefaultGrid_1_0, DpToPx(9, false));
            }
        }

        public static void SetDefaultEditableListInputFieldPaddings(params View[] views)
        {
            foreach (View view in views)
            {
                // Uses an equal 9 dp on all four sides, scaled by zoom.
                view.SetPadding(DpToPx(9), DpToPx(9), DpToPx(9), DpToPx(9));
            }
        }

        public static void SetDefaultListPageEditViewInputFieldPaddings(params View[] views)
        {
            foreach (View view in views)
            {
                // Left, top and bottom are literal pixel values that are not converted from dp.
                // Only the right side goes through DpToPx, via DefaultGrid_1_0, without zoom.
                view.SetPadding(view is Spinner ? 9 : 16, 9, DefaultGrid_1_0, 9);
            }
        }

        /// <summary>
        /// Combines an input type, which selects the numeric soft keyboard, with a
        /// DigitsKeyListener, which filters typed characters. The listener limits which characters
        /// are allowed, not where they may appear.
        /// </summary>
        public static EditText MakeEditTextNumeric(this EditText view, bool allowSigned, bool allowDecimal)
        {
            // ReSharper disable once BitwiseOperatorOnEnumWithoutFlags
            InputTypes inputType = InputTypes.ClassNumber;
            string digitsString = "0123456798";

            if (allowSigned)
            {
                // ReSharper disable once BitwiseOperatorOnEnumWithoutFlags
                inputType |= InputTypes.NumberFlagSigned;
                digitsString += "-+";
            }

            if (allowDecimal)
            {
                // ReSharper disable once BitwiseOperatorOnEnumWithoutFlags
                inputType |= InputTypes.NumberFlagDecimal;
                // Both comma and period are accepted so either decimal separator can be typed.
                digitsString += ".,";
            }

            view.InputType = inputType;
            view.KeyListener = DigitsKeyListener.GetInstance(digitsString);

            return view;
        }

        /// <summary>
        /// The state list returns the first entry whose states match. That is why the empty state
        /// set, which matches everything, is added after the pressed entry. Leaving the pressed
        /// state fades out over 250 ms.
        /// </summary>
        public static StateListDrawable MakeColorSelector(Color color)
        {
            StateListDrawable retVal = new StateListDrawable();
            retVal.SetExitFadeDuration(250);
            retVal.AddState(new[] { Android.Resource.Attribute.StatePressed }, new ColorDrawable(color));
            retVal.AddState(new int[] { }, new ColorDrawable(Color.Transparent));
            return retVal;
        }

        #endregion setting up view stuff

        #region device info

        /// <summary>
        /// Converts the physical screen size to dp and compares the shorter side with 480 dp. A
        /// 1080x2340 screen at density 2.625 is 411x891 dp, so it does not count as a tablet.
        /// </summary>
        public static bool IsTablet
        {
            get
            {
                DisplayMetrics metrics = Application.Context.Resources.DisplayMetrics;
                int width = PxToDp(metrics.WidthPixels);
                int height = PxToDp(metrics.HeightPixels);
                int minScreenSize = Math.Min(width, height);

                return minScreenSize >= 480;
            }
        }

        #endregion device info

        #region converting sizes

        /// <summary>
        /// Multiplies dp by display density and, when allowed, by the zoom multiplier, truncating
        /// the result. Zero stays zero.
        /// </summary>
        public static int DpToPx(int dp, bool allowZoomFactor = true)
        {
            if (dp == 0)
            {
                return 0;
            }

            if (!allowZoomFactor)
            {
                return (int)(dp * Resources.System.DisplayMetrics.Density);
            }
            
            // With density 2.0 and zoom 125, DpToPx(16) is 16*2*1.25 = 40.
            int retVal = (int)(dp * Resources.System.DisplayMetrics.Density * CalculateGlobalZoomFactor());

            // A nonzero dp that truncates to 0, for example 1 dp at density 0.75 and zoom 50, is
            // raised to 1 px so thin lines stay visible. The unzoomed branch above has no such
            // floor.
            if (retVal == 0)
            {
                return 1;
            }

            return retVal;
        }

        /// <summary>
        /// Divides by density and truncates and does not undo the zoom factor. 1080 px at density
        /// 2.625 gives 411.
        /// </summary>
        public static int PxToDp(int px)
        {
            if (px == 0)
            {
                return 0;
            }

            return (int)(px / Resources.System.DisplayMetrics.Density);
        }

        /// <summary>
        /// brarariaSize is a percentage of baseSize. Both 0 and 100 return baseSize unchanged. With
        /// limitMaxSize, the percentage is capped at 210. For example, 150 with base 14 gives 21,
        /// and 300 with the limit gives 210, so 29.4.
        /// </summary>
        public static float CalculateFontSize(double brarariaSize, float baseSize, bool limitMaxSize)
        {
            if (brarariaSize == 0.0 || brarariaSize == 100.0)
            {
                return baseSize;
            }

            if (limitMaxSize && brarariaSize > 210.0)
            {
                brarariaSize = 210.0;
            }

            return (float)brarariaSize / 100f * baseSize;
        }

        #endregion converting sizes

        #region Constants

        /// <summary>
        /// Read once at type initialization; SetTextAppearance uses it to choose between API
        /// overloads.
        /// </summary>
        public static int SdkLevel = (int)Build.VERSION.SdkInt;

        #endregion Constants

        #region iconManager

        /// <summary>
        /// Decodes the asset with sampling bounded by width on both sides, then scales it to the
        /// exact width. The source is recycled only when scaling produced a different bitmap,
        /// because recycling the returned instance would leave it unusable.
        /// </summary>
        public static Bitmap GetSimpleBrarariaLogo(Android.Content.Res.AssetManager assets, int width)
        {
            Bitmap source = LoadSampledBitmapUtil.DecodeSampledBitmap(assets, "fullscreen/simple_brararia_logo.png", width, width);
            Bitmap bitmap = BitmapUtil.ScaleBitmapByWidth(source, width);
            if (bitmap != source)
            {
                source.Recycle();
            }
            return bitmap;
        }

        /// <summary>
        /// Same decode, scale and recycle steps as GetSimpleBrarariaLogo, using the full logo
        /// asset.
        /// </summary>
        public static Bitmap GetBrarariaLogo(Android.Content.Res.AssetManager assets, int width)
        {
            Bitmap source = LoadSampledBitmapUtil.DecodeSampledBitmap(assets, "fullscreen/brararia_logo.png", width, width);
            Bitmap bitmap = BitmapUtil.ScaleBitmapByWidth(source, width);
            if (bitmap != source)
            {
                source.Recycle();
            }
            return bitmap;
        }

        /// <summary>
        /// Draws the icon at the specific size and color.
        /// Can be very slow when drawing to many icons. The method draws every icon from the assets folder, there is a cashing system included.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        private static Bitmap GetIconBitmap(Icon icon)
        {
            Bitmap iconBitmap;
            // The icon id is the cache key, so icons that share an id reuse the first rendered
            // bitmap without decoding again.
            string iconKey = icon.GetId();
            iconBitmap = BitmapCache.Singleton.GetBitmapFromMemCache(iconKey);
            if (iconBitmap != null)
            {
                return iconBitmap;
            }
            // Assets are looked up as Category/Large/IconName.png and scaled down to SizePx, which
            // is a square size in pixels.
            string iconpath = icon.Category + "/Large/" + icon.IconName + ".png";
            Color iconColor = new Color(icon.Color.ArgbInt);
            Bitmap tempBitmap = LoadSampledBitmapUtil.DecodeSampledBitmap(Application.Context.Assets, iconpath, icon.SizePx, icon.SizePx);
            Bitmap scaledBitmap = Bitmap.CreateScaledBitmap(tempBitmap, icon.SizePx, icon.SizePx, true);
            iconBitmap = Bitmap.CreateBitmap(icon.SizePx, icon.SizePx, Bitmap.Config.Argb8888);

            iconBitmap?.EraseColor((int)Color.Transparent);

            // The shader paints the scaled image, the multiply filter tints it with the icon
            // color, and the result is drawn onto a transparent square bitmap.
            Paint paint = new Paint();
            paint.SetShader(new BitmapShader(scaledBitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp));
            paint.SetColorFilter(new PorterDuffColorFilter(iconColor, PorterDuff.Mode.Multiply));
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Screen));
            new Canvas(iconBitmap).DrawRect(0, 0, icon.SizePx, icon.SizePx, paint);
            // The intermediate bitmaps are recycled once drawn; only iconBitmap is kept and
            // cached.
            tempBitmap.Recycle();
            scaledBitmap.Recycle();
            BitmapCache.Singleton.AddBitmapToMemoryCache(iconKey, iconBitmap);
            return iconBitmap;
        }

        /// <summary>
        /// Renders at 24 dp without zoom so navigation icons keep a fixed size. A null color
        /// becomes white, so the white fallback passed on is never needed.
        /// </summary>
        public static Drawable GetNavigationBarIcon(Context context, string iconName, BrarariaColor brarariaColor)
        {
            brarariaColor = brarariaColor ?? BrarariaColor.ConstWhite;
            return GetIconDrawable(context, new BrarariaIcon(iconName, DpToPx(24, false), brarariaColor), BrarariaColor.ConstWhite);
        }

        /// <summary>
        /// Size is in dp, scaled by density but not by zoom. A null color also becomes white.
        /// </summary>
        public static Drawable GetContentIcon(this Context context, string iconName, BrarariaColor color, int size = 24)
        {
            color = color ?? BrarariaColor.ConstWhite;
            return GetIconDrawable(context, new BrarariaIcon(iconName, DpToPx(size, false), color), color);
        }

        /// <summary>
        /// Skips the null-color check and custom icon lookup done by the overload below and always
        /// renders from the asset folder.
        /// </summary>
        public static Drawable GetIconDrawable(Context context, BrarariaIcon icon)
        {
            return new BitmapDrawable(context.Resources, GetIconBitmap(icon));
        }

        /// <summary>
        /// If icon.Color is null and a fallbackColor assigned, a new icon is build with the fallback color. This is used in the Variables class.
        /// If no color and no fallback is provided, a execption is thrown
        /// </summary>
        /// <param name="context"></param>
        /// <param name="icon"></param>
        /// <param name="fallbackColor">Is used when icon color is null</param>
        /// <returns></returns>
        public static Drawable GetIconDrawable(this Context context, BrarariaIcon icon, BrarariaColor fallbackColor)
        {
            if (icon.Color == null)
            {
                if (fallbackColor == null)
                {
                    throw new Exception("No IconColor set");
                }

                // Rebuilds the icon from OriginalIconName, size and fallback color rather than
                // changing the passed instance.
                icon = new BrarariaIcon(icon.OriginalIconName, icon.SizePx, fallbackColor);
            }

            Bitmap bitmap;

            // Custom icons come from CustomIconManager; every other icon goes through the cached
            // asset renderer.
            if (CustomIconManager.Instance.GetIsCustomIcon(icon))
            {
                bitmap = CustomIconManager.Instance.GetCustomIconBitmap(icon);
            }
            else
            {
                bitmap = GetIconBitmap(icon);
            }

            Drawable dr = new BitmapDrawable(context.Resources, bitmap);
            return dr;
        }

        /// <summary>
        /// Layers are drawn in array order, so the badge is drawn on top of the given drawable.
        /// </summary>
        public static LayerDrawable AddNumberBadge(Drawable drawable, int number, Color backgroundColor, Color foregroundColor)
        {
            CountDrawable badge = new CountDrawable(backgroundColor, foregroundColor);
            badge.SetCount(number);
            return new LayerDrawable(new Drawable[] { drawable, badge });
        }

        #endregion iconManager

        #region DateTimePicker

        public static void ShowDateTimePicker(this Context context, bool showDate, bool showTime, DateTime startValue, Action<DateTime> onSet)
        {
            if (context is Activity activity)
            {
                HideSoftKeyboard(activity);
            }

            // When both parts are requested, a date dialog opens first and its OK handler opens a
            // time dialog. The final value takes year, month and day from the first dialog and
            // hour, minute and second from the second, marked as local time. Cancel on either
            // dialog ends the chain without calling onSet.
            if (showDate && showTime)
            {
                ShowDateTimePicker(context, true, false, startValue, dateValue =>
                {
                    ShowDateTimePicker(context, false, true, startValue, timeValue =>
                    {
                        DateTime newValue = new DateTime(dateValue.Year, dateValue.Month, dateValue.Day, timeValue.Hour, timeValue.Minute, timeValue.Second, DateTimeKind.Local);
                        onSet(newValue);
                    });
                });
                return;
            }

            View view;
            Func<DateTime> getValue;

            if (showDate)
            {
                // The start value's time of day is dropped, so the picker begins at midnight of
                // that date.
                DatePicker picker = new DatePicker(context)
                {
                    DateTime = new DateTime(startValue.Year, startValue.Month, startValue.Day)
                };

                view = picker;
                getValue = () => picker.DateTime;
            }
            else if (showTime)
            {
                TimePicker picker = new TimePicker(context)
                {
                    CurrentHour = new Integer(startValue.Hour),
                    CurrentMinute = new Integer(startValue.Minute),
                };
                picker.SetIs24HourView(new Java.Lang.Boolean(true));
                view = picker;
                // Only hour and minute come from the picker; seconds are always 0, and the date
                // part is fixed and not meant to be read.
                getValue = () => new DateTime(1754, 1, 1, (int)picker.CurrentHour, (int)picker.CurrentMinute, 0, DateTimeKind.Local);
            }
            else
            {
                // Neither flag set: no dialog is shown and onSet is never called.
                return;
            }

            // OK reports the picked value, Clear reports PlatformVariables.EmptyDateTime, and
            // Cancel closes the dialog without calling onSet.
            var dialog = new AlertDialog.Builder(context)
                ?.SetView(view)
                ?.SetPositiveButton(DataBaseTextConstant.WINDOWOKBUTTON, (_, _) => onSet(getValue()))
                ?.SetNegativeButton(DataBaseTextConstant.WINDOWCLEARBUTTON, (_, _) => onSet(PlatformVariables.EmptyDateTime))
                ?.SetNeutralButton(DataBaseTextConstant.WINDOWCANCELBUTTON, (_, _) => { })
                ?.Show();

            dialog?.DeactivateAllButtonCapitalLetters();
        }

        #endregion DateTimePicker

        #region external services

        /// <summary>
        /// Returns false for a null or empty string, an unparsable URI, or when starting the
        /// activity throws, for example when no app handles the URI. It returns true once the view
        /// activity has started.
        /// </summary>
        public static bool OpenUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            var intentUri = Uri.Parse(uri);
            if (intentUri == null)
            {
                return false;
            }

            Intent intent = new Intent(Intent.ActionView);
            // NewTask is required because the activity is started from the application context,
            // not from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetData(intentUri);
            try
            {
                // ReSharper disable once MethodSupportsCancellation
                // ReSharper disable once UseConfigureAwait
                Application.Context.StartActivity(intent);
            }
            catch(System.Exception e)
            {
                DebugUtil.LogError($"{nameof(AndroidHelper)}->{nameof(OpenUri)}, exception:{e.Message}, stack:{e.StackTrace}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a send-multiple mail intent with html type; recipient fields are split into
        /// arrays and empty fields are left out. setResultDelegate receives true after the mail app
        /// is started, or the caught exception, including one from a missing attachment file.
        /// Attachments are moved, not copied: their original files are deleted.
        /// </summary>
        public static void SendMail(Context context, string to, string cc, string bcc, string subject, string body, string attachmentPath = null, Action<object> setResultDelegate = null, string[] attachmentsPath = null)
        {
            try
            {
                // Clears files left from earlier sends first, so copying attachments with reused
                // file names does not collide with old copies.
                PurgeUiAccessibleStorage();

                Intent emailIntent = new Intent(Intent.ActionSend)
                    .SetFlags(ActivityFlags.GrantReadUriPermission)
                    .SetAction(Intent.ActionSendMultiple);
                emailIntent.SetType("text/html");

                if (!string.IsNullOrWhiteSpace(to))
                {
                    emailIntent.PutExtra(Intent.ExtraEmail, SplitEMail(to));
                }

                if (!string.IsNullOrWhiteSpace(cc))
                {
                    emailIntent.PutExtra(Intent.ExtraCc, SplitEMail(cc));
                }

                if (!string.IsNullOrWhiteSpace(bcc))
                {
                    emailIntent.PutExtra(Intent.ExtraBcc, SplitEMail(bcc));
                }

                if (!string.IsNullOrWhiteSpace(subject))
                {
                    emailIntent.PutExtra(Intent.ExtraSubject, subject);
                }

                if (!string.IsNullOrWhiteSpace(body))
                {
                    try
                    {
                        emailIntent.PutExtra(Intent.ExtraText, body);
                    }
                    catch (System.Exception)
                    {
                        emailIntent.PutExtra(Intent.ExtraText, body);
                    }
                }

                // BuildAttachmentUris will return an empty list if no (valid) attachments are defined
                var attachments = AndroidHelper.BuildAttachmentUris(emailIntent, attachmentPath, attachmentsPath);

                // EXTRA_STREAM is added only when there is at least one attachment.
                if (attachments.Any())
                {
                    emailIntent.PutParcelableArrayListExtra(Intent.ExtraStream, attachments);
                }

                // ReSharper disable once MethodSupportsCancellation
                // ReSharper disable once UseConfigureAwait
                context.StartActivity(emailIntent);
                setResultDelegate?.Invoke(true);
            }
            catch (System.Exception ExceptionHandler)
            {
                setResultDelegate?.Invoke(ExceptionHandler);
            }
        }

        /// <summary>
        /// Returns the single path's URI first, then the array entries in order, skipping null or
        /// empty paths. Two attachments with the same file name in one call make the second copy
        /// throw, and that exception reaches the SendMail caller.
        /// </summary>
        private static List<IParcelable> BuildAttachmentUris(Intent emailIntent, string attachmentPath = null, string[] attachmentsPath = null)
        {
            var output = new List<IParcelable>();

            if (!string.IsNullOrEmpty(attachmentPath))
            {
                var uri = AndroidHelper.MoveInternalFileToUiAccessibleStorage(emailIntent, attachmentPath);
                if (uri != null)
                {
                    output.Add(uri);
                }
            }

            if (attachmentsPath != null)
            {
                output.AddRange(
                    attachmentsPath
                        .Where(x => !string.IsNullOrEmpty(x))
                        .Select(attachment => AndroidHelper.MoveInternalFileToUiAccessibleStorage(emailIntent, attachment))
                        .Where(uri => uri != null));
            }

            return output;
        }

        private static void PurgeUiAccessibleStorage()
        {
            // Uses the files directory of NotificationHelper.LastActivity, the same app files
            // directory that TakePicture and the plugin start use. Mkdirs makes the listing below
            // work on the first run.
            var _fileDir = new File(NotificationHelper.LastActivity.FilesDir, "sharedfiles");
            _fileDir.Mkdirs();
            foreach (var path in System.IO.Directory.GetFiles(_fileDir.Path).ToArray())
            {
                System.IO.File.Delete(path);
            }
        }

        ///<summary>
        /// Returns the Uri of the file in the AccessibleStorage.
        ///</summary>
        private static Uri MoveInternalFileToUiAccessibleStorage(Intent emailIntent, string attachmentPath = null)
        {
            if (!string.IsNullOrEmpty(attachmentPath))
            {
                // check if given path is pointing to an existing file
                // throwing the exception might cause a crash if the given path is not properly generated in the calling method
                if (!new File(attachmentPath).Exists())
                {
                    throw new System.Exception("File does not exist at specified path");
                }

                var activity = NotificationHelper.LastActivity;

                var targetDir = new File(activity.FilesDir, "sharedfiles");
                targetDir.Mkdirs();
                var targetFile = new File(targetDir.Path, System.IO.Path.GetFileName(attachmentPath));
                System.IO.File.Copy(attachmentPath, targetFile.Path);
                System.IO.File.Delete(attachmentPath);

                // The authority string must match a FileProvider declared for the app, or
                // GetUriForFile throws.
                return FileProvider.GetUriForFile(activity, "com.anveonav.provider", targetFile);
            }

            return null;
        }

        /// <summary>
        /// Splits on comma, semicolon and space and drops empty pieces, so "a; b,c" gives three
        /// entries: a, b and c.
        /// </summary>
        private static string[] SplitEMail(string mail)
        {
            if (mail == null)
            {
                return System.Array.Empty<string>();
            }

            return mail.Split(new[] { ',', ';', ' ' })
                .Where(i => !string.IsNullOrWhiteSpace(i))
                .ToArray();
        }

        ///<summary>
        ///A local AppCompatActivity is requred
        ///</summary>
        public static string TakePicture(Activity activity, int requestCode)
        {
            // check if camera is available
            Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture)
                .SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

            if (takePictureIntent.ResolveActivity(activity.PackageManager) == null)
            {
                throw new System.Exception("No Camera found");
            }

            var filename = FileHelper.GetCollisionResistentFileName();

            try
            {
                var _fileDir = new File(activity.FilesDir, "sharedfiles");
                _fileDir.Mkdirs();
                var _file = new File(_fileDir, filename);

                // ExtraOutput must be a content URI from the FileProvider so the camera app can
                // write into the private files directory.
                var photoUri = FileProvider.GetUriForFile(activity, "com.anveonav.provider", _file);

                takePictureIntent.PutExtra(MediaStore.ExtraOutput, photoUri);
                activity.StartActivityForResult(takePictureIntent, requestCode);
                return _file.AbsolutePath;
            }
            catch (IOException)
            {
            }

            return null;
        }

        /// <summary>
        /// Writes fileContent to a new temp file in the shared folder and passes its content URI as
        /// both output and stream extras. For one plugin name it also adds the two byte arrays as
        /// Base64 text, so bytes 1, 2, 3 travel as "AQID". The temp file path is returned to the
        /// caller.
        /// </summary>
        public static string NamirialStartPluginWithFile(Activity activity, string pluginName, byte[] fileContent, byte[] extension, byte[] extension2, int requestCode)
        {
            Intent namirialIntent = new Intent("com.anveonav.anveomobile.plugin." + pluginName)
                .SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

            var _fileDir = new File(activity.FilesDir, "sharedfiles");
            // Mkdir creates only one level; that is enough because FilesDir already exists.
            _fileDir.Mkdir();

            // Create a temporary file
            File file = File.CreateTempFile("plugin_temp_", "", _fileDir);

            // Save content to temporary file
            System.IO.File.WriteAllBytes(file.AbsolutePath, fileContent);

            var uri = FileProvider.GetUriForFile(activity, "com.anveonav.provider", file);

            namirialIntent.PutExtra(MediaStore.ExtraOutput, uri);
            namirialIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            namirialIntent.PutExtra(Intent.ExtraStream, uri);

            if (pluginName == "anveopluginfornamirial")
            {
                namirialIntent.PutExtra("license", Convert.ToBase64String(extension));
                namirialIntent.PutExtra("config", Convert.ToBase64String(extension2));
            }

            // Grants read and write access on the URI to one fixed package explicitly, in addition
            // to the flags on the intent.
            activity.GrantUriPermission("com.anveonav.anveopluginfornamirial", uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

            activity.StartActivityForResult(namirialIntent, requestCode);

            return file.AbsolutePath;
        }

        /// <summary>
        /// Writes the bytes to a .json temp file under the external files directory and passes its
        /// absolute path, the user name and the same bytes decoded as UTF-8 text. Any failure is
        /// logged and rethrown as a new exception carrying the original message.
        /// </summary>
        public static string ApcStartPluginWithFile(Activity activity, ref byte[] fileContent, string userName, int requestCode)
        {
            try
            {
                Intent apcIntent = new Intent("apcmobile.getcontent");

                var _fileDir = new File(activity.GetExternalFilesDir("json"), "sharedfiles");
                _fileDir.Mkdir();

                // Create a temporary file with extension json
                File file = File.CreateTempFile("apc_", ".json", _fileDir);

                // Save content to temporary file
                System.IO.File.WriteAllBytes(file.AbsolutePath, fileContent);

                var apcFilename = file.AbsolutePath;

                apcIntent.PutExtra("filename", apcFilename);
                apcIntent.PutExtra("loginname", userName);
                apcIntent.PutExtra("anveocontent", System.Text.Encoding.UTF8.GetString(fileContent));
                apcIntent.AddCategory(Intent.CategoryDefault);
                activity.StartActivityForResult(apcIntent, requestCode);
                return file.AbsolutePath;
            }
            catch (System.Exception exception)
            {
                DebugUtil.LogError($"{nameof(AndroidHelper)}->{nameof(ApcStartPluginWithFile)}, exception:{exception.Message}, stack:{exception.StackTrace}");
                throw new System.Exception("Apc App not found, exception:" + exception.Message);
            }
        }

        #endregion external services

        #region Keyboard

        /// <summary>
        /// Hiding needs a window token, which comes from the focused view. With no focused view
        /// nothing happens.
        /// </summary>
        public static void HideSoftKeyboard(this Activity activity)
        {
            View view = activity.CurrentFocus;
            InputMethodManager imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            if (view != null)
            {
                imm?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
            }
        }

        #endregion Keyboard
    }

    /// <summary>
    /// Holds only a field name as a settable property.
    /// </summary>
    public class FocusedListPageControl
    {
        public string FieldName { get; set; }
    }
}
