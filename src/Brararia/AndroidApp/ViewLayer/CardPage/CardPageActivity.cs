/*
 * Shows a card page as a scrollable tab strip in the app bar above a swipeable pager of fragments,
 * both built from a CardPageViewModel created from the page model. OnCreate builds the views and
 * links the tabs to the pager. OnStart binds the view model's SelectedTab and HideSoftKeyboard
 * properties to the UI and listens for tab selection, and OnStop removes these bindings and the
 * listener again.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using EldeNo.Model.Card;
using EldeNo.Tools;

namespace Brararia.AndroidApp.ViewLayer.CardPage
{
	[Activity(WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
	public class CardPageActivity : Presenter.OnlinePageActivity
	{
		/// <summary>
		/// Stays null when OnCreate returns early, which is why OnStart and OnStop check it.
		/// </summary>
		TabLayout _tabs;
		ViewPager _fragments;

		ViewModel.Card.CardPageViewModel _viewModel;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			//base.OnCreate muss als erstes aufgerufen werden
			if (CancelOnCreate)
				return;

			//Viewmodel
			_viewModel = new ViewModel.Card.CardPageViewModel((CardPageModel)PageModel);
			Init(_viewModel);

			//Tabs einbinden
			_tabs = ViewManager.AddView(new TabLayout(this), AppBarLayout,
				new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent));

			//Die Details Fragments
			_fragments = ViewManager.AddView(new ViewPager(this), RootView,
				new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1));

			_tabs.TabMode = TabLayout.ModeScrollable;

			//Tabs disabled
			if (!_viewModel.ShowTabs)
			{
				_tabs.Visibility = ViewStates.Gone;
			}

			//Adapter setzen
			_fragments.Adapter = new CardPageFragmentPagerAdapter(_viewModel, SupportFragmentManager);
			// Keeps one page on each side of the current page alive while swiping.
			_fragments.OffscreenPageLimit = 1;

			//Text und Icons der Tabs setzen
			_tabs.SetupWithViewPager(_fragments);
			var tabTextColor = _viewModel.MenuHeaderTextColor.ArgbInt;
			// With a single tab and no title, the frame background color replaces the menu header
			// text color.
			if (_viewModel.Tabs.Count == 1 && string.IsNullOrEmpty(_viewModel.Title))
				tabTextColor = _viewModel.FrameBackgroundColor.ArgbInt;
			// Selected and unselected tabs get the same text color, and the indicator uses it as
			// well.
			_tabs.SetTabTextColors(tabTextColor, tabTextColor);
			_tabs.SetSelectedTabIndicatorColor(tabTextColor);
		}

		/// <summary>
		/// Writes the user's choice back to the view model, whose binding then sees the position
		/// already selected and does nothing.
		/// </summary>
		void Tabs_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
		{
			_viewModel.SelectedTab = _tabs.SelectedTabPosition;
		}

		public override OnlinePageViewModel OnlinePageViewModel => _viewModel;

		protected override void OnStart()
		{
			base.OnStart();

			if (_tabs != null)
			{
				//Tab selected
				_tabs.SetBinding("BackgroundColor", new Binding()
				{
					Source = _viewModel,
					CompareValues = false,
					Path = _viewModel.GetName(x => x.SelectedTab),
					SourceValue = () =>
					{
						return _viewModel.SelectedTab;
					},
					UIValue = (arg1, arg2) =>
					{
						if (arg2)
						{
							// Selecting only on a differing position stops a loop with
							// Tabs_TabSelected.
							if (arg1 is int i && i != _tabs.SelectedTabPosition)
							{
								this.SetUiValue(() => _tabs.GetTabAt(i).Select(), "");
							}
						}
						return null;
					},
				});
				_tabs.TabSelected += Tabs_TabSelected;
			}

			// With ReadInitValue false, the current value is not applied when binding, so the
			// keyboard is hidden only on a later change.
			this.SetBinding("HideSoftKeyboard", new Binding()
			{
				Source = _viewModel,
				CompareValues = false,
				ReadInitValue = false,
				FireOnlyPropertyChange = true,
				Path = _viewModel.GetName(x => x.HideSoftKeyboard),
				SourceValue = () =>
				{
					return _viewModel.HideSoftKeyboard;
				},
				UIValue = (arg1, arg2) =>
				{
					if (arg2)
					{
						this.SetUiValue(() => AndroidHelper.HideSoftKeyboard(this), "");
					}
					return null;
				},
			});
		}

		protected override void OnStop()
		{
			base.OnStop();

			// These names must match the ones used in OnStart; the tab selection binding is
			// registered as "BackgroundColor".
			_viewModel.UnRegisterSingleProperty("BackgroundColor");
			_viewModel.UnRegisterSingleProperty(nameof(_viewModel.HideSoftKeyboard));

			if (_tabs != null)
			{
				_tabs.TabSelected -= Tabs_TabSelected;
			}
		}
	}
}
