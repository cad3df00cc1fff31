/*
 * Shows a section heading as a large, bold-styled TextView. The constructor sets a default look,
 * and Bind then fills in the caption and group colour from a CardSectionViewModel. Unlike the
 * other item views, it attaches no bindings, so later view model changes do not reach it.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using View = Android.Views.View;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
    public class CardSectionView : CardItemView
    {
        private readonly TextView _textView;


        public CardSectionView(Context context)
        {
            _textView = new TextView(context);
            AndroidHelper.SetTextAppearance(_textView, AndroidHelper.TextAppearance.large, true);
            _textView.SetTextColor(new Color(PlatformVariables.ForegroundColor.ArgbInt));
            // Padding leaves the left edge flush and puts two grid units above the text, so it is
            // set apart from the item before it.
            _textView.SetPadding(0, AndroidHelper.Grid_2_0, AndroidHelper.Grid_1_0, AndroidHelper.Grid_1_0);
            // Set after the text appearance, so this pixel size replaces the appearance's size.
            _textView.SetTextSize(ComplexUnitType.Px, AndroidHelper.Default_Section_TextSize);

            InitItemViews(_textView);
        }


        public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
        {
            base.Bind(itemViewModel, false);

            if (itemViewModel is not CardSectionViewModel sectionViewModel)
                return;

            // The caption is copied once; the view does not follow later caption changes.
            _textView.Text = sectionViewModel.Caption;

            // Replaces the platform foreground colour set in the constructor with the section's
            // group colour.
            _textView.SetTextColor(new Color(sectionViewModel.BodyGroupColor.ArgbInt));
        }

        public override View GetView()
        {
            return _textView;
        }
    }
}
