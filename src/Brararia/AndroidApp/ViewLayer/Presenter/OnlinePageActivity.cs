/*
 * Builds the shared frame for online pages. The frame holds a toolbar coloured from the page's
 * colours, a vertical content column, overlay layers for blocking and pinch zoom, and toolbar
 * items for promoted actions, the page menu and sync. OnCreate assembles the view tree and wires
 * the listeners. OnCreateOptionsMenu later adds the items and, on narrow screens with many
 * buttons, moves promoted actions into a row of image buttons. Each promoted action is stored once
 * as a closure and reached by list position from either its toolbar item or its row button. Sync
 * counts arrive through bindings and are drawn as a badge, and a finished pinch stores a new
 * global zoom factor and reopens the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.AlertDialogMenuChooser;
using Brararia.AndroidApp.ViewLayer.ListPage;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.Widgets;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.ImportedCode;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.MainMenuPage;
using EldeNo.Tools;
using DalPage = EldeNo.Dal.Page;
using BrarariaTask = System.Threading.Tasks.Task;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Brararia.AndroidApp.ViewLayer.Presenter
{
	/// <summary>
	/// Subclasses can switch off pinch zoom through CanZoom and can react to keyboard changes
	/// through KeyboardIsShown, which is only called for list page models.
	/// </summary>
	public abstract class OnlinePageActivity : BindingActivity
	{
		/// <summary>
		/// Vertical column that holds the app bar and, when needed, the promoted-button row. It is
		/// the first child of the overlay frame, so every later child of the frame draws on top of
		/// it.
		/// </summary>
		protected Android.Widget.LinearLayout RootView;

		Toolbar _toolbarView;
		protected LinearLayout AppBarLayout;
		IMenuItem _menuItemOverflow;
		IMenuItem _menuItemSync;

		SimplePageRequestViewModel _simplePageRequestViewModel;
		
		/// <summary>
		/// The activity's actual content view: a FrameLayout stacking RootView, the blocking view,
		/// the centred progress and wait text, and the optional zoom indicator, in that order.
		/// </summary>
		FrameLayout _blockingViewRapper;

		/// <summary>
		/// The three colour defaults apply until InitTheme reads the page colours, and they stay in
		/// effect when the colour collection is null.
		/// </summary>
		protected Android.Graphics.Color AppBarForegroundColor { get; private set; } = Color.White;

		protected BrarariaColor AppBarIconBrarariaColor { get; private set; } = BrarariaColor.ConstWhite;

		protected Android.Graphics.Color AppBarBackgroundColor { get; private set; } = Color.Red;

		protected LinearLayout _promotedButtonLayout;
		/// <summary>
		/// Parallel to _promotedMenuItemActions: a menu item and its action share the same index,
		/// and OnOptionsItemSelected relies on that.
		/// </summary>
		private readonly List<IMenuItem> _promotedMenuItems = new List<IMenuItem>();
		private readonly List<Action> _promotedMenuItemActions = new List<Action>();

		private TextView _zoomIndicator;
		private ScaleListener _scaleListener;
		private ScaleGestureDetector _scaleDetector;

		/// <summary>
		/// Set in OnCreateOptionsMenu when the promoted buttons do not fit the toolbar. It hides
		/// the toolbar copies and builds the bottom row instead.
		/// </summary>
		private bool _promotedButtonsInExtraRow;

		public virtual bool CanZoom => true;

		public virtual OnlinePageViewModel OnlinePageViewModel => null;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// When creation is cancelled nothing below runs, so RootView, the toolbar and the zoom
			// objects stay null. Register/UnregisterSystemListener check RootView and
			// _scaleListener for null.
			if (GetCancelOnCreate())
			{
				return;
			}

			// Registering the request view model with the bindings gives OnActivityResult a target
			// to forward results to.
			_simplePageRequestViewModel = new SimplePageRequestViewModel(this, PageModel.SimplePageReqModel);
			Bindings.AddViewModels(new AndroidBaseViewModel[] { _simplePageRequestViewModel });

			_blockingViewRapper = new FrameLayout(this);

			RootView = new LinearLayout(this)
			{
				LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
				Orientation = Android.Widget.Orientation.Vertical
			};

			_blockingViewRapper.AddView(RootView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// FrameLayout draws later children over earlier ones, so the blocking view and the
			// progress wrapper cover RootView.
			_blockingViewRapper.AddView(CreateBlockingView(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			var progressBarWrapper = new LinearLayout(this)
			{
				Orientation = Android.Widget.Orientation.Vertical
			};

			progressBarWrapper.SetGravity(GravityFlags.Center);

			progressBarWrapper.AddView(CreateProgressBarForBlockingView(), new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center });
			progressBarWrapper.AddView(CreateWaitTextForBlockingView(), new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.Center, TopMargin = 20 });

			_blockingViewRapper.AddView(progressBarWrapper, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			ViewManager.SetViewId(RootView);

			AppBarLayout = ViewManager.AddView(new LinearLayout(this) { Orientation = Android.Widget.Orientation.Vertical }, RootView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

			_toolbarView = ViewManager.AddView(new Toolbar(this), AppBarLayout, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

			// The overlay frame, not RootView, becomes the content view, so the blocking layers
			// also cover the app bar.
			SetContentView(_blockingViewRapper);
			SetSupportActionBar(_toolbarView);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			// InitTheme tints the toolbar's navigation icon, so it runs after home-as-up has been
			// enabled.
			InitTheme();

			// The zoom indicator is centred text on a background, hidden until a pinch starts. It
			// is added last to the frame, so it sits above the blocking view.
			if (CanZoom)
			{
				_scaleListener = new ScaleListener(this);
				_scaleDetector = new ScaleGestureDetector(this, _scaleListener);
				_zoomIndicator = new TextView(this)
				{
					Visibility = ViewStates.Gone,
					LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
					{
						Gravity = GravityFlags.Center
					}
				};

				_zoomIndicator.SetBackgroundResource(Resource.Drawable.LockButtonBackground);
				_blockingViewRapper.AddView(_zoomIndicator);
			}

			// OnResume calls this again. It unsubscribes first, so each handler stays attached
			// once.
			RegisterSystemListener();
		}

		protected virtual void KeyboardIsShown(VirtualKeyboardChange virtualKeyboardChange)
		{
		}

		/// <summary>
		/// Every touch goes to the scale detector first, and while a pinch is in progress the
		/// blocking view is shown over the page. Errors are only logged, and the event is always
		/// passed on to the base dispatch.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			try
			{
				_scaleDetector?.OnTouchEvent(e);
				if (_scaleListener != null && _scaleListener.ScalingInProgress)
				{
					_blockingView.Visibility = ViewStates.Visible;
				}
			}
			catch (Exception ex)
			{
				DebugUtil.LogError("DispatchTouchEvent, OnlinePageActivity-> exception:" + ex.Message + ", stack:" + ex.StackTrace);
			}

			return base.DispatchTouchEvent(e);
		}

		/// <summary>
		/// Runs as the pinch changes: it shows the current factor followed by a percent sign, for
		/// example 120%, and hides the indicator once scaling stops.
		/// </summary>
		private void ScaleListener_StateChanged(object sender, EventArgs e)
		{
			_zoomIndicator.Text = _scaleListener.CalculatedScaleFactor + "%";
			_zoomIndicator.Visibility = _scaleListener.ScalingInProgress ? ViewStates.Visible : ViewStates.Gone;
			AndroidHelper.SetTextAppearance(_zoomIndicator, AndroidHelper.TextAppearance.large, false);
		}

		private void ScaleListenerOnScaleEnded(object sender, EventArgs e)
		{
			_zoomIndicator.Visibility = _scaleListener.ScalingInProgress ? ViewStates.Visible : ViewStates.Gone;

			if (_scaleListener.ScalingInProgress)
			{
				return;
			}

			// After the pinch, the blocking view is hidden again. The page is reopened only when
			// the factor differs from the stored global one, so a pinch that ends at 100 while 100
			// is stored changes nothing.
			_blockingView.Visibility = ViewStates.Invisible;

			if (App.GlobalZoomFactor != _scaleListener.CalculatedScaleFactor)
			{
				App.GlobalZoomFactor = _scaleListener.CalculatedScaleFactor;

				ReopenPageWithNewModel();
			}
		}

		/// <summary>
		/// Elevation is set first, so the app bar keeps its shadow even when the colour collection
		/// is missing. In that case the colour properties keep their defaults and nothing is
		/// tinted.
		/// </summary>
		void InitTheme()
		{
			ViewCompat.SetElevation(AppBarLayout, AndroidHelper.ToolbarEvelation);

			if (OnlinePageSfaCollection == null)
			{
				DebugUtil.LogError("OnlinePageActivity->InitTheme, OnlinePageSfaCollection is null");
				return;
			}

			AppBarBackgroundColor = new Color(OnlinePageSfaCollection.FrameBackgroundColor.ArgbInt);
			AppBarForegroundColor = new Color(OnlinePageSfaCollection.FrameButtonIconColor.ArgbInt);
			AppBarIconBrarariaColor = OnlinePageSfaCollection.FrameButtonIconColor;

			if (AndroidHelper.SdkLevel >= (int)global::Android.OS.BuildVersionCodes.L && Window != null)
			{
				Window.SetStatusBarColor(AppBarBackgroundColor);
				// The light status bar flag, which gives dark status bar icons, is used only when
				// the background is exactly opaque white in ARGB. Any other colour, even near
				// white, keeps the default icons.
				Window.DecorView.SystemUiVisibility = OnlinePageSfaCollection.FrameBackgroundColor.ArgbInt == Color.White.ToArgb() ? StatusBarVisibility.Visible | StatusBarVisibility.LightStatusBar : StatusBarVisibility.Visible;
			}

			AppBarLayout.SetBackgroundColor(AppBarBackgroundColor);
			
			_toolbarView.SetTitleTextColor(new Color(OnlinePageSfaCollection.FrameTextColor.ArgbInt));
			_toolbarView.NavigationIcon.SetColorFilter(AppBarForegroundColor, PorterDuff.Mode.SrcAtop);


			RootView.SetBackgroundColor(new Color(OnlinePageSfaCollection.BodyBackgroundColor.ArgbInt));
		}

		/// <summary>
		/// Adds one always-shown toolbar item for a promoted entry and appends its action at the
		/// matching index. The action hides the keyboard and queues the entry's script, and it does
		/// nothing when the page model is not a BrarariaPageModel.
		/// </summary>
		private IMenuItem AddPromotedMenuItem(IMenu menu, BrarariaMenuDataItem promotedMenuItemModel)
		{
			var iconString = promotedMenuItemModel.Icon;
			var drawable = AndroidHelper.GetIconDrawable(this, new BrarariaIcon(iconString, AndroidHelper.DefaultGrid_1_5, AppBarIconBrarariaColor), BrarariaColor.ConstWhite);

			var result = menu.Add(promotedMenuItemModel.Description);
			result.SetIcon(drawable);
			result.SetShowAsAction(ShowAsAction.Always);
			result.SetTitle(promotedMenuItemModel.Description);

			_promotedMenuItemActions.Add(() =>
			{
				AndroidHelper.HideSoftKeyboard(this);

				(PageModel as BrarariaPageModel)?.EnqueueScriptOnPage(promotedMenuItemModel.ActionCode, promotedMenuItemModel.ExtendedEntryInfo);
			});

			return result;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			var brarariaPageModel = PageModel as BrarariaPageModel;
			if (brarariaPageModel != null && brarariaPageModel.PromotedMenuItems != null && brarariaPageModel.PromotedMenuItems.Count > 0)
			{
				// Counts the buttons the toolbar would need: a base of one, one for a page menu,
				// one per promoted entry, and, on list pages, one each for filters, sortable
				// fields and an edit mode that is not Deactivated.
				var promotedButtonCount = 1;

				if (PageModel.HasPageMenu)
				{
					promotedButtonCount++;
				}

				promotedButtonCount += brarariaPageModel.PromotedMenuItems.Count;

				var listPageModel = PageModel as ListPageModel;
				if (listPageModel != null)
				{
					// if FilterFieldModels isn't load => load them now
					if (listPageModel.FilterFieldModels == null)
					{
						// FilterFieldModels must be non-null after this call, because its Count is
						// read next.
						listPageModel.GetFilterFieldModels();
					}

					if (listPageModel.FilterFieldModels.Count > 0)
					{
						promotedButtonCount++;
					}

					var sortableDalFields = listPageModel.GetSortableDalFields();
					if (sortableDalFields.Count > 0)
					{
						promotedButtonCount++;
					}
					var editMode = listPageModel.ToggleEditMode.Get();
					if (editMode != DalPage.ElementFieldEnums.ListPageEditMode.Deactivated)
					{
						promotedButtonCount++;
					}
				}

				// Example: 1 base + 1 page menu + 3 promoted + 1 filter = 6 on a 400dp-wide
				// screen, so the promoted entries move to the extra row. Without the filter the
				// count is 5 and all entries stay in the toolbar.
				if (Resources.Configuration.ScreenWidthDp < 450 && promotedButtonCount > 5)
				{
					_promotedButtonsInExtraRow = true;
				}

				// Select is lazy, so AddPromotedMenuItem runs for each entry inside this loop.
				// When the loop ends, every entry has a menu item and an action at the same index.
				foreach (var result in brarariaPageModel.PromotedMenuItems.Select(promotedMenuItemModel => AddPromotedMenuItem(menu, promotedMenuItemModel)))
				{
					if (_promotedButtonsInExtraRow)
					{
						// Hidden toolbar items stay in the menu, so their positions still match
						// the actions list.
						result.SetVisible(false);
					}

					_promotedMenuItems.Add(result);

				}

				if (_promotedButtonsInExtraRow)
				{
					_promotedButtonLayout = new LinearLayout(this)
					{
						Orientation = Android.Widget.Orientation.Horizontal
					};
					ViewCompat.SetElevation(_promotedButtonLayout, AndroidHelper.BottomBarEvelation);
					_promotedButtonLayout.SetBackgroundColor(AppBarBackgroundColor);

					// n walks the entries in the same order as the loop above, so
					// _promotedMenuItemActions[n] is this entry's action.
					var n = 0;
					foreach (var promotedMenuItemModel in brarariaPageModel.PromotedMenuItems)
					{
						var imageButton = new ImageButton(this);

						// A long press shows the entry's description as a long toast.
						imageButton.LongClick += (s, v) =>
						{
							var description = promotedMenuItemModel.Description;
							var text = description;
							var toast = Toast.MakeText(this, text, ToastLength.Long);
							toast?.Show();
						};

						var iconString = promotedMenuItemModel.Icon;
						// An empty icon name falls back to the actions icon; a null name is not
						// replaced.
						if (iconString == string.Empty)
						{
							iconString = "actions";
						}

						var drawable = AndroidHelper.GetIconDrawable(this, new BrarariaIcon(iconString, AndroidHelper.Grid_1_5, AppBarIconBrarariaColor));
						imageButton.SetImageDrawable(drawable);

						AndroidHelper.SetItemBackgroundSelectable(imageButton);
						// Zero width with weight 1 gives every button an equal share of the row.
						_promotedButtonLayout.AddView(imageButton, new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1f));

						var action = _promotedMenuItemActions[n];
						imageButton.Click += (s, v) =>
						{
							action();
						};
						n++;
					}
					// The row is appended after the children RootView already holds, which places
					// it below them.
					RootView.AddView(_promotedButtonLayout);
				}
			}

			(this as ListPageActivity)?.AddListMenuItems(menu);

			// The sync item is always shown. UpdateSyncBadgeCount replaces its icon with a badged
			// one.
			_menuItemSync = menu.Add("Synchronize");
			_menuItemSync.SetIcon(AndroidHelper.GetNavigationBarIcon(this, "sync", AppBarIconBrarariaColor));
			_menuItemSync.SetShowAsAction(ShowAsAction.Always);
			UpdateSyncBadgeCount();

			var showMainMenu = PageModel is MainMenuPageModel;
			if (PageModel.HasPageMenu || showMainMenu)
			{
				// The overflow item uses its own ImageButton as action view, so taps reach the
				// Click handler below and OnOptionsItemSelected only returns true for it. On the
				// main menu page, a long press opens the extended application menu chooser.
				_menuItemOverflow = menu.Add("Menu");

				var v = new ImageButton(this);
				AndroidHelper.SetItemBackgroundSelectable(v);
				v.SetImageDrawable(AndroidHelper.GetNavigationBarIcon(this, "more", AppBarIconBrarariaColor));

				_menuItemOverflow.SetActionView(v);
				_menuItemOverflow.SetShowAsAction(ShowAsAction.Always);

				if (showMainMenu)
				{
					v.LongClick += (sender, e) =>
					{
						new PageLineMenuPresenter(this, PageModel.PageId).ShowChooser("APPLICATIONMENUEXTENDED");
					};
				}

				v.Click += (sender, e) =>
				{
					PageModel?.ShowPageMenu();
				};
			}
			return base.OnCreateOptionsMenu(menu);
		}

		protected override void RegisterViewModelsProperties()
		{
			base.RegisterViewModelsProperties();

			// Both sync counters use the same handler. Any change re-reads both counts from the
			// sync model on a background task and applies them through SetUiValue, so the badge
			// shows a pair read together. UIValue itself returns null.
			this.SetBinding(nameof(App.SynchronisationViewModel.OpenSendingTasksCount), new Binding()
			{
				Source = App.SynchronisationViewModel,
				BindingId = BindingActivityId,
				CompareValues = false,
				Path = App.SynchronisationViewModel.GetName<SyncViewModel>(x => x.OpenSendingTasksCount),
				SourceValue = () => App.SynchronisationViewModel.OpenSendingTasksCount,
				UIValue = (arg1, arg2) =>
				{

                    TaskUtil.Run(() =>
                    {
                        var openSendingTasksCount = AppModel.Singleton.SyncModel.OpenSendingTasksCount.Get();
                        var openReadyForProcessingReceivingTasksCount = AppModel.Singleton.SyncModel.OpenReadyForProcessingReceivingTasksCount.Get();
                        SetUiValue(() => UpdateSyncBadgeCount(openSendingTasksCount, openReadyForProcessingReceivingTasksCount), nameof(App.SynchronisationViewModel.OpenSendingTasksCount));
                    });
                    return null;
				}
			});
			this.SetBinding(nameof(App.SynchronisationViewModel.OpenReadyForProcessingReceivingTasksCount), new Binding()
			{
				Source = App.SynchronisationViewModel,
				BindingId = BindingActivityId,
				CompareValues = false,
				Path = App.SynchronisationViewModel.GetName<SyncViewModel>(x => x.OpenReadyForProcessingReceivingTasksCount),
				SourceValue = () => App.SynchronisationViewModel.OpenReadyForProcessingReceivingTasksCount,
				UIValue = (arg1, arg2) =>
				{
					TaskUtil.Run(() =>
					{
						var openSendingTasksCount = AppModel.Singleton.SyncModel.OpenSendingTasksCount.Get();
						var openReadyForProcessingReceivingTasksCount = AppModel.Singleton.SyncModel.OpenReadyForProcessingReceivingTasksCount.Get();
						SetUiValue(() => UpdateSyncBadgeCount(openSendingTasksCount, openReadyForProcessingReceivingTasksCount), nameof(App.SynchronisationViewModel.OpenReadyForProcessingReceivingTasksCount));
					});
					return null;
				}
			});
		}

		/// <summary>
		/// Returns early until the menu has created the sync item. The icon is mail when received
		/// tasks wait for processing, otherwise sync, and the badge carries the open sending count.
		/// Example: 3 sending and 0 receiving gives the sync icon with 3; 0 and 2 gives the mail
		/// icon with 0.
		/// </summary>
		private void UpdateSyncBadgeCount(int openSendingTasksCount, int openReadyForProcessingReceivingTasksCount)
		{
			if (_menuItemSync == null)
			{
				return;
			}

			var icon = openReadyForProcessingReceivingTasksCount > 0
				? AndroidHelper.GetNavigationBarIcon(this, "mail", AppBarIconBrarariaColor)
				: AndroidHelper.GetNavigationBarIcon(this, "sync", AppBarIconBrarariaColor);

            _menuItemSync.SetIcon(AndroidHelper.AddNumberBadge(icon, openSendingTasksCount, AppBarBackgroundColor, AppBarForegroundColor));

			// The count is set again only when the icon is a LayerDrawable with a CountDrawable at
			// layer index 1. Other shapes stay as AddNumberBadge made them.
			if (!(_menuItemSync.Icon is LayerDrawable d))
			{
				return;
			}

			if (!(d.GetDrawable(1) is CountDrawable countDrawable))
			{
				return;
			}

			countDrawable.SetCount(openSendingTasksCount);
			countDrawable.Mutate();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item == _menuItemOverflow)
			{
				return true;
			}

			if (item == _menuItemSync)
			{
				PageModel.ShowSync();
				return true;
			}

			switch (item.ItemId)
			{
				// The home button closes the page through the view model command, and only when
				// CanExecute allows it.
				case Android.Resource.Id.Home:
					var page = GetPageViewModel();
					if (page.ClosePage.CanExecute(null))
					{
						page.ClosePage.Execute(null);
					}
					return true;
			}

			// Promoted items are matched by reference, and the action at the same index runs.
			var n = 0;
			foreach (var imageButton in _promotedMenuItems)
			{
				if (imageButton == item)
				{
					_promotedMenuItemActions[n]?.Invoke();
				}
				n++;
			}

			return base.OnOptionsItemSelected(item);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Removing the handler before adding it keeps a single GlobalLayout subscription
			// across repeated resumes.
			RootView.ViewTreeObserver.GlobalLayout -= ViewTreeObserver_GlobalLayout;
			RootView.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;

			// On resume, the current script request's result is given an exception as its value,
			// where every link of the chain exists.
			PageModel?.SimplePageReqModel?.ScriptArgs?.Result?.SetResultValue(new Exception("The Script failed, there was a problem with a requested result. Please try again."));

			RegisterSystemListener();
		}

		protected override void OnPause()
		{
			base.OnPause();
			// Listeners are removed while the activity is paused, and OnResume adds them back.
			UnregisterSystemListener();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			UnregisterSystemListener();
		}

		protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			_simplePageRequestViewModel.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>
		/// Reads the visible window area, which the soft keyboard can shrink, and passes it to the
		/// app-wide handler. Only list page models get the result through KeyboardIsShown.
		/// Exceptions are logged, not rethrown.
		/// </summary>
		private void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
		{
			try
			{
				var r = new Android.Graphics.Rect();
				Window.DecorView.GetWindowVisibleDisplayFrame(r);
				var vkc = App.HandleUiKeyboardMeasurementsChanges(r);

				if (PageModel is EldeNo.Model.BrarariaPage.ListPageModel)
				{
					KeyboardIsShown(vkc);
				}
			}
			catch (Exception ex)
			{
				DebugUtil.LogError("OnlinePageActivity->HandleUiKeyboardMeasurementsChanges, exception:" + ex.Message);
			}
		}

		private void RegisterSystemListener()
		{
			UnregisterSystemListener();

			if (RootView != null)
			{
				RootView.ViewTreeObserver.GlobalLayout += ViewTreeObserver_GlobalLayout;
			}

			if (_scaleListener != null)
			{
				_scaleListener.StateChanged += ScaleListener_StateChanged;
				_scaleListener.ScaleEnded += ScaleListenerOnScaleEnded;
			}
		}

		private void UnregisterSystemListener()
		{
			if (RootView != null)
			{
				RootView.ViewTreeObserver.GlobalLayout -= ViewTreeObserver_GlobalLayout;
			}

			if (_scaleListener != null)
			{
				_scaleListener.StateChanged -= ScaleListener_StateChanged;
				_scaleListener.ScaleEnded -= ScaleListenerOnScaleEnded;
			}
		}
	}
}
