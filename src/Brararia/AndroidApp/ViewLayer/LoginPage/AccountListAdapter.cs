/*
 * Fills a list with one row per local user from the login page view model; each row is a TextView
 * showing the user's full name in the user's stored text colour.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using EldeNo.ComplexDataTypes;
using System;

namespace Brararia.AndroidApp.ViewLayer.LoginPage
{
    public class AccountListAdapter : BaseAdapter
    {
        private readonly LoginPageViewModel _viewModel;

        public AccountListAdapter(LoginPageViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Both the row count and the row content read AllLocalUserXmlInfos at call time.
        /// </summary>
        public override Int32 Count => _viewModel.AllLocalUserXmlInfos.Count;

        /// <summary>
        /// Returns null for every position; rows are built only in GetView, and item IDs are the
        /// positions.
        /// </summary>
        public override Java.Lang.Object GetItem(Int32 position)
        {
            return null;
        }

        public override Int64 GetItemId(Int32 position)
        {
            return position;
        }

        public override View GetView(Int32 position, View convertView, ViewGroup parent)
        {
            var sidesMargin = AndroidHelper.DefaultCaption_TextSize;
            var user = _viewModel.AllLocalUserXmlInfos[position];

            var l = new TextView(parent.Context);
            l.Text = user.FullName;
            l.SetTextSize(Android.Util.ComplexUnitType.Px, AndroidHelper.DefaultEditText_TextSize);
            // Top and bottom padding use the caption text size value, end padding uses
            // DefaultGrid_0_5 and start padding is zero; the text size is set in pixels.
            l.SetPadding(0, sidesMargin, AndroidHelper.DefaultGrid_0_5, sidesMargin);
            // The colour is parsed from user.TextColor by BrarariaColor.FromHex, with ConstWhite
            // as its second argument.
            l.SetTextColor(new Color(BrarariaColor.FromHex(user.TextColor, BrarariaColor.ConstWhite).ArgbInt));
            
            return l;
        }
    }
}
