/*
 * Feeds a pager with one CardPageTabFragment per tab of the card page view model. Each fragment
 * gets only its tab index and a state name through its arguments, and each tab title is read from
 * the matching tab view model.
 */
using System;
using Android.OS;
using AndroidX.Fragment.App;
using Brararia.AndroidApp.ViewLayer.CardPage;
using Java.Lang;
using Brararia.AndroidApp.ViewModel.Card;
using String = Java.Lang.String;

 
public class CardPageFragmentPagerAdapter : FragmentStatePagerAdapter
{
    public readonly CardPageViewModel CardPageViewModel;

    /// <summary>
    /// Constructor the Android runtime uses when it wraps an existing Java object.
    /// </summary>
    protected CardPageFragmentPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }
    
    public CardPageFragmentPagerAdapter(CardPageViewModel cardPageViewModel, FragmentManager fm) : base(fm)
    {
        CardPageViewModel = cardPageViewModel;
    }

    public override int Count => CardPageViewModel.Tabs.Count;

    public override AndroidX.Fragment.App.Fragment GetItem(int position)
    {


        var pageId = CardPageViewModel.PageId;
        var tabIndex = position;

        var bundle = new Bundle();
        bundle.PutInt("TabIndex", position);
        // For page 3, tab 1 this yields "Page3Tab1", so every tab of every page gets its own state
        // name.
        bundle.PutString("InstanceStateName",$"Page{pageId}Tab{tabIndex}");
        return new CardPageTabFragment {Arguments = bundle};
    }

    public override ICharSequence GetPageTitleFormatted(int position)
    {
        return new String(CardPageViewModel.GetTabViewModelByTabIndex(position).TabTitle);
    }
}
