/*
 * Builds menu data from the ACF menu tables and from runtime app state. LoadMainMenu reads the
 * first ACF Menu record for title, colors, theme and entry number, may run its on-open script, and
 * then loads the page element menu rows for that entry number with no page filter. LoadPageMenu
 * loads the rows of one page element. GetMenuItem turns each row into an item and resolves its
 * action code and theme-aware colors. LoadApplicationMenu instead assembles a fixed system menu
 * from user management, properties and log files. Only the two Load*Menu table loaders take the
 * shared lock.
 */
using Brararia.AppTranslation;
using LannoVex.BL;
using static LannoVex.BL.LoginMainProcess;
using LannoVex.UI;
using LannoVex.UserManagement;

using EldeNo.AppPropertyManagement;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.Model;
using EldeNo.Script;
using EldeNo.Tools;
using EldeNo.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using static EldeNo.ImportedCode.BrarariaScriptConstants;

namespace EldeNo.ImportedCode
{
	public static class BrarariaMenuUtil
	{

		#region Error Handling Constants

		internal const string NoBaseDefinitionWithUnSynchronizedChanges = "Found no base definition. You have unsynchronized open changes, please call your support for further instructions.";
		internal const string NoBaseDefinition = "Found no base definition, please logout and renew your database.";
		internal const string InitNoBaseDefinitionFound = "Initialization cannot be completed because no data has been received. Typical reasons could be an incorrect setup of the synchronization packages or missing delta scripts in Dynamics. Please contact your system admin.";
		#endregion

		/// <summary>
		/// Held by LoadPageMenu and LoadMainMenu so only one of them reads the menu tables at a
		/// time; LoadApplicationMenu, HasPageMenu and a direct call to
		/// LoadBrarariaPageElementMenuItems do not take it.
		/// </summary>
		private static readonly object Locker = new object();

		/// <summary>
		/// Returns an empty BrarariaMenuData when no rows match, never one with an empty Items list.
		/// </summary>
		public static BrarariaMenuData LoadPageMenu(string brarariaPageCode, int brarariaPageElementLineNo, bool enableLineChoiceRequiredFilter, bool lineChoiceRequired)
		{
			lock (Locker)
			{
				List<BrarariaMenuDataItem> pageMenu = LoadBrarariaPageElementMenuItems(brarariaPageCode, brarariaPageElementLineNo, enableLineChoiceRequiredFilter, lineChoiceRequired);

				if (pageMenu.Count == 0)
				{
					return new BrarariaMenuData();
				}

				// Page menus get no background color or title and are flagged as page menus.
				// lineChoiceRequired is stored as given, even when the filter was disabled.
				return new BrarariaMenuData(pageMenu, "", true, lineChoiceRequired, "");
			}
		}
		public static bool CheckAcfMenuTableExistsAndHasEntries()
		{
			return LannoVex.BL.AppConsistency.CheckAcfMenuTableExistsAndHasEntries(true);
		}


		/// <summary>
		/// Returns an empty BrarariaMenuData when ACF Menu has no records or the item list is
		/// empty. Throws when COUNT reports records but FINDFIRST finds none.
		/// </summary>
		public static BrarariaMenuData LoadMainMenu()
		{
			lock (Locker)
			{
				// get main menu items
				int lineNo;
				String backGroundColor = "";
				String onClosePageActionCode = "";
				// Theme option 1 is used when the table has no "Brararia Theme" column.
				int brarariaThemeOption = 1;

				string title = "";

				using (UITable tbl = new UITable("ACF Menu"))
				{
					if (tbl.COUNT() == 0)
					{
						return new BrarariaMenuData(); // menu is empty
					}

					if (!tbl.FINDFIRST())
					{
						throw new Exception("Error loading Main Menu");
					}
					// The Entry No. selects the menu's items below as their page element line
					// number. It is read before the on-open script runs.
					lineNo = tbl.GETVALUE_INT("Entry No.");
					// The helper runs the on-open script and, only when one ran, calls FINDFIRST
					// again, so Description and the fields after it are read after the script.
					RunOnOpenMenuScript(tbl);

					title = tbl.GETVALUE_STRING("Description");
					// Optional columns fall back to empty strings when the table lacks them.
					backGroundColor = tbl.CheckColumnExist("Background Color") ? tbl.GETVALUE_STRING("Background Color") : "";
					onClosePageActionCode = tbl.CheckColumnExist("OnClosePage Action Code") ? tbl.GETVALUE_STRING("OnClosePage Action Code") : "";

					if (tbl.CheckColumnExist("Brararia Theme"))
					{
						// PageThemeManager maps the stored option value to a theme id, and that id
						// drives color resolution for every item and ends up in ThemeId.
						brarariaThemeOption = AppPropertyManagement.PageThemeManager.ParseBrarariaThemeOption(tbl.GETVALUE_INT("Brararia Theme")).ThemeId;
					}
				}

				// An empty page code skips the page filter, so rows match on line number alone.
				// Passing a real theme id instead of -1 lets GetMenuItem resolve color names
				// through the theme.
				List<BrarariaMenuDataItem> mainMenu = LoadBrarariaPageElementMenuItems("", lineNo, false, false, brarariaThemeOption);

				if (mainMenu.Count == 0)
				{
					return new BrarariaMenuData();
				}

				return new BrarariaMenuData(mainMenu, backGroundColor, false, false, title) {MainMenuOnClosePageActionCode = onClosePageActionCode, ThemeId = brarariaThemeOption};
			}
		}

		/// <summary>
		/// Builds the system menu without reading menu tables. Level 0 headers use sort keys such
		/// as "100", and their level 1 children use "100.0", "100.1" and so on.
		/// </summary>
		public static BrarariaMenuData LoadApplicationMenu(object[] executePageMenuItemCommandExtendedParameter)
		{
			// The feature list is used below only for the DisallowPasswordChanges check.
			Dictionary<string, object> dict = new UIUserManagement().GetActivateFeatureList();


			List<BrarariaMenuDataItem> menu = new List<BrarariaMenuDataItem>();

			List<SingleCompany> availableCompanies = new UIUserManagement().GetAvailableCompanies();
			// The company and language groups appear only when there is more than one choice. Each
			// child carries its SingleCompany or SingleLanguage in ExtendedEntryInfo, and its
			// index i forms the key; for example, the third company gets "100.2".
			if (availableCompanies.Count() > 1)
			{
				// Group headers have an empty action code; only their children name a system
				// script.
				menu.Add(GenerateApplicationMenuItem(DataBaseTextConstant.CHOOSECOMPANY, "", "organization", "100", 0));
				for (int i = 0; i < availableCompanies.Count(); i++)
				{
					BrarariaMenuDataItem item = GenerateApplicationMenuItem(availableCompanies[i].VirtualName, SYSTEM_SCRIPT_CODE_CHOOSECOMPANY, "book",
						string.Format("100.{0}", i), 1);
					item.ExtendedEntryInfo = new object[] { availableCompanies[i] };
					menu.Add(item);
				}
			}

			List<SingleLanguage> availableLanguages = new UIUserManagement().GetAvailableLanguages();
			if (availableLanguages.Count() > 1)
			{
				menu.Add(GenerateApplicationMenuItem(DataBaseTextConstant.CHANGELANGUAGE, "", "book", "200", 0));
				for (int i = 0; i < availableLanguages.Count(); i++)
				{
					BrarariaMenuDataItem item = GenerateApplicationMenuItem(availableLanguages[i].LanguageName, SYSTEM_SCRIPT_CODE_CHANGELANGUAGE, "book",
						String.Format("200.{0}", i), 1);
					item.ExtendedEntryInfo = new object[] { availableLanguages[i] };
					menu.Add(item);
				}
			}

			menu.Add(GenerateApplicationMenuItem(DataBaseTextConstant.SYNCSTATUS, SYSTEM_SCRIPT_CODE_SYNCSTATUS, "sync", "300", 0));
			menu.Add(GenerateApplicationMenuItem(DataBaseTextConstant.RESET, SYSTEM_SCRIPT_CODE_RESET, "download", "400", 0));
			// The emergency export header has two children that share one action code and differ
			// only by the "email" or "http" argument.
			menu.Add(GenerateApplicationMenuItem(DataBaseTextConstant.EMERGENCYDATAEXPORT, "", "download", "500", 0));
			BrarariaMenuDataItem item1 = GenerateApplicationMenuItem("per EMail", SYSTEM_SCRIPT_CODE_EMERGENCY_EXTRACTION, "download", "500.0", 1);
			item1.ExtendedEntryInfo = new object[] { "email" };
			menu.Add(item1);
			BrarariaMenuDataItem item2 = GenerateApplicationMenuItem("per Http", SYSTEM_SCRIPT_CODE_EMERGENCY_EXTRACTION, "download", "500.1", 1);
			item2.ExtendedEntryInfo = new object[] { "http" };
			menu.Add(item2);

			// Shown only when the key exists and its value is false; a missing key hides the
			// entry.
			if (dict.ContainsKey("DisallowPasswordChanges") && (bool)dict["DisallowPasswordChanges"] == false)
			{
				menu.Add(GenerateApplicationMenuItem(DataBaseTextConstant.CHANGEPASSWORD, SYSTEM_SCRIPT_CODE_CHANGEPASSWORD, "lock", "600", 0));
			}
			string activateBiometricalStringConfig = AppPropertyManager.Instance.GetPropertyValue(AppPropertyManager.PropertyName.Login_ActivateBiometricalLogin);

			// The property must be exactly "1" and a biometric type must be detected. The entry's
			// label and action code then switch on whether biometric login is already set up for
			// the current database name.
			if (activateBiometricalStringConfig != null && activateBiometricalStringConfig == "1" && AppModel.Singleton.AuthenticationWithBiometrics.DeviceDetectedBiometric != CrossPlatformManagers.AuthenticationWithBiometrics.DetectedBiometric.None)
			{
				bool biometricIsConfiguredForLogin =UserManager.CheckConfigWithBiometricLoginPasswordIsActivated(Session.GetInstance().dbName);
				menu.Add(GenerateApplicationMenuItem(biometricIsConfiguredForLogin ? DataBaseTextConstant.BIOMETRICDEACTIVATELOGIN: DataBaseTextConstant.BIOMETRICACTIVATELOGIN, biometricIsConfiguredForLogin? SYSTEM_BIOMETRICDEACTIVATELOGIN: SYSTEM_BIOMETRICACTIVATELOGIN, "lock", "700", 0));
			}
			menu.Add(GenerateApplicationMenuItem(DataBaseTextConstant.LOGOUT, SYSTEM_SCRIPT_CODE_LOGOUT, "off", "701", 0));

			// A null parameter leaves out every log and debug entry below, so Logout is the last
			// item.
			if (executePageMenuItemCommandExtendedParameter != null) // production mode ( normal mode )
			{
				menu.Add(GenerateApplicationMenuItem("Show log report", SYSTEM_SCRIPT_SHOW_LOCALLOGREPORT, "document", "800", 0));

				// The Activate/Deactivate label is fixed when the menu is built, from the logging
				// state at that moment.
				menu.Add(GenerateApplicationMenuItem("Debug:" + (FileDebugLogger.ActivateFileLogging ? "Deactivate" : "Activate") + " file log", SYSTEM_SCRIPT_LOCAL_FILE_LOGREPORT_ACTIVATION, "document", "801",
					0));

				if (FileDebugLogger.HasLogFiles())
				{
					menu.Add(GenerateApplicationMenuItem("Debug:Existing file log/s", "", "document", "802", 0));

					// Adds one level 1 child per log file, keyed by position as "802.0", "802.1"
					// and so on, each carrying its file path.
					menu.AddRange(FileDebugLogger.GetLogFileNames().Select((t, i) =>
					{
						BrarariaMenuDataItem item = GenerateApplicationMenuItem(t.FileName, SYSTEM_SCRIPT_SHOW_LOCAL_FILE_LOGREPORT, "document", $"802.{i}", 1);

						item.ExtendedEntryInfo = new object[] { t.FilePath };

						return item;
					}));

					menu.Add(GenerateApplicationMenuItem("Debug:Email file log/s", SYSTEM_SCRIPT_Email_LOCAL_FILE_LOGREPORT, "document", "803", 0));

					menu.Add(GenerateApplicationMenuItem("Debug:Delete file log/s", SYSTEM_SCRIPT_DELETE_LOCAL_FILE_LOGREPORT, "document", "804", 0));
				}
			}

			// White background; the application menu is neither a page menu nor titled.
			return new BrarariaMenuData(menu, "#ffffff", false, false, "") { };
		}


		/// <summary>
		/// All system entries share black text and icon on white. The sort key is wrapped as a
		/// one-element array, so "100.0" stays {"100.0"}, unlike table rows, whose keys are split
		/// on dots.
		/// </summary>
		private static BrarariaMenuDataItem GenerateApplicationMenuItem(String description, String actionCode, String icon, String sortingText, int level = 0)
		{
			return new BrarariaMenuDataItem(description, actionCode, icon, BrarariaColor.ConstBlack, BrarariaColor.ConstBlack, BrarariaColor.ConstWhite, level, new[] { sortingText });
		}

		/// <summary>
		/// Filters the page element menu table and maps each row to an item. A blank page code
		/// skips the page filter. The line choice filter applies only when enabled. Visible = true
		/// is required only if that column exists. A themeId of -1 makes colors parse as plain hex.
		/// Returns an empty list, not null, when nothing matches.
		/// </summary>
		public static List<BrarariaMenuDataItem> LoadBrarariaPageElementMenuItems(string brarariaPageCode, int brarariaPageElementLineNo, bool enableLineChoiceRequiredFilter, bool lineChoiceRequired, int themeId = -1)
		{
			List<BrarariaMenuDataItem> brarariaPageElementMenuItems = new List<BrarariaMenuDataItem>();


			using (UITable tbl = new UITable("ACF Brararia Page Element Menu"))
			{

				// The key sets the iteration order, so items come out ordered by page, line and
				// then Sorting.
				tbl.SETCURRENTKEY("Brararia Page Code", "Brararia Page Element Line No.", "Sorting");

				if (brarariaPageCode != "")
				{
					tbl.SETRANGE("Brararia Page Code", brarariaPageCode);
				}
				tbl.SETRANGE("Brararia Page Element Line No.", brarariaPageElementLineNo);

				if (enableLineChoiceRequiredFilter)
				{
					tbl.SETRANGE("Line choice required", lineChoiceRequired);
				}

				if (tbl.CheckColumnExist("Visible"))
				{
					tbl.SETRANGE("Visible", true);
				}

				if (tbl.FINDFIRST())
				{
					// FINDFIRST guards the loop so an empty set adds nothing; the loop ends when
					// NEXT returns 0.
					do
					{
						BrarariaMenuDataItem item = GetMenuItem(tbl, themeId);

						brarariaPageElementMenuItems.Add(item);
					} while (tbl.NEXT(0) != 0);
				}
			}

			return brarariaPageElementMenuItems;
		}

		/// <summary>
		/// Counts visible rows for a page across all its element lines. For list pages, only rows
		/// not requiring a line choice count; other page types get no line choice filter.
		/// </summary>
		public static bool HasPageMenu(string pageCode, DalPage.BrarariaPageType pageTypeFilter)
		{

			using (UITable tbl = new UITable("ACF Brararia Page Element Menu"))
			{

				tbl.SETRANGE("Brararia Page Code", pageCode);

				if (pageTypeFilter == DalPage.BrarariaPageType.ListPage)
				{
					tbl.SETRANGE("Line choice required", false);
				}

				if (tbl.CheckColumnExist("Visible"))
				{
					tbl.SETRANGE("Visible", true);
				}

				return tbl.COUNT() > 0;

			}

		}


		/// <summary>
		/// The description goes through database translation rather than being read raw. A non-zero
		/// OnClick Script ID overrides Action Code with a marker plus the id padded to ten digits;
		/// for example, id 42 gives "#ANVSCRPT#0000000042".
		/// </summary>
		private static BrarariaMenuDataItem GetMenuItem(UITable acfFWebPageElementMenuTable, int themeId)
		{
			var description = DataBaseTranslation.TranslateField(acfFWebPageElementMenuTable, "Description");
			var actionCode = acfFWebPageElementMenuTable.GETVALUE_STRING("Action Code").Trim();
			if (acfFWebPageElementMenuTable.GETVALUE_INT("OnClick Script ID") != 0)
			{
				actionCode = "#ANVSCRPT#" + acfFWebPageElementMenuTable.GETVALUE_INT("OnClick Script ID").ToString().PadLeft(10, '0');
			}

			// With no action code and no script but a linked page set, the action code becomes a
			// single space, which is not empty.
			if (String.IsNullOrEmpty(actionCode) && acfFWebPageElementMenuTable.GETVALUE_INT("OnClick Script ID") == 0 &&
				!String.IsNullOrEmpty(acfFWebPageElementMenuTable.GETVALUE_STRING("Linked Brararia Page")))
			{
				actionCode =
					" ";
			}
			int level = acfFWebPageElementMenuTable.GETVALUE_INT("Level");

			// Each color uses theme resolution when a theme id is given, otherwise a direct hex
			// parse. Text and icon colors fall back to the platform foreground, and the background
			// falls back to the default main menu item background.
			BrarariaColor textColor = themeId != -1
				? ConvertColorDefinition(themeId, acfFWebPageElementMenuTable.GETVALUE_STRING("Text Color"),
					PlatformVariables.ForegroundColor)
				: BrarariaColor.FromHex(acfFWebPageElementMenuTable.GETVALUE_STRING("Text Color"),
					PlatformVariables.ForegroundColor);
			BrarariaColor backgroundColor = themeId != -1
				? ConvertColorDefinition(themeId, acfFWebPageElementMenuTable.GETVALUE_STRING("Background Color"),
					PlatformVariables.DefaultMainMenuItemBackgroundColor)
				: BrarariaColor.FromHex(acfFWebPageElementMenuTable.GETVALUE_STRING("Background Color"),
					PlatformVariables.DefaultMainMenuItemBackgroundColor);
			BrarariaColor iconColor = themeId != -1 ? ConvertColorDefinition(themeId, acfFWebPageElementMenuTable.GETVALUE_STRING("Icon Color"), PlatformVariables.ForegroundColor) : BrarariaColor.FromHex (acfFWebPageElementMenuTable.GETVALUE_STRING("Icon Color"), PlatformVariables.ForegroundColor);
			string iconName = acfFWebPageElementMenuTable.GETVALUE_STRING("Icon Description");

			// An empty Sorting Text yields {""}; "10.3" yields {"10", "3"}.
			string[] sortingText = acfFWebPageElementMenuTable.GETVALUE_STRING("Sorting Text").Split('.');

			// Promoted and Fill Fit Icon stay 0 and false when their columns are missing.
			int promotedOptionValue = 0;
			if (acfFWebPageElementMenuTable.CheckColumnExist("Promoted"))
			{
				promotedOptionValue = acfFWebPageElementMenuTable.GETVALUE_INT("Promoted");
			}

			bool fillFitIcon = false;
			if (acfFWebPageElementMenuTable.CheckColumnExist("Fill Fit Icon"))
			{
				fillFitIcon = (bool)acfFWebPageElementMenuTable.GETVALUE("Fill Fit Icon");
			}

			return new BrarariaMenuDataItem(description, actionCode, iconName, iconColor, textColor, backgroundColor, level, sortingText){PromotedOptionValue = promotedOptionValue, FillFitIcon = fillFitIcon };
		}

		/// <summary>
		/// Checks the value in order. An empty value gives the fallback. Anything containing "#" is
		/// parsed as hex, with red, not the given fallback, used if parsing fails. Otherwise the
		/// value is taken as a theme property name: unknown names give the fallback, and known ones
		/// have their stored value parsed as hex with the given fallback.
		/// </summary>
		private static BrarariaColor ConvertColorDefinition(int themeId, string val, BrarariaColor fallback)
		{
			if (string.IsNullOrEmpty(val))
			{
				return fallback;
			}

			if (val.Contains("#"))
			{
				return BrarariaColor.FromHex(val, BrarariaColor.ConstRed);
			}

			if (!AppPropertyManager.Instance.IsThemeProperty(themeId, val))
			{
				return fallback;
			}
			BrarariaColor colorResult = BrarariaColor.FromHex(AppPropertyManager.Instance.GetThemePropertyValue(themeId, val), fallback);
			return colorResult;
		}

		/// <summary>
		/// Runs the menu's on-open script when the column exists and is not blank. Script
		/// exceptions are logged and swallowed, so loading goes on. Afterwards the table is moved
		/// back to its first record, and the method throws if none is found, because the caller
		/// reads fields from the current record next.
		/// </summary>
		private static void RunOnOpenMenuScript(UITable acfMenuTable)
		{
			string onOpenMenuActionCode = acfMenuTable.CheckColumnExist("OnOpenMenu Action Code") ? acfMenuTable.GETVALUE_STRING("OnOpenMenu Action Code") : "";
			if (onOpenMenuActionCode.Trim() == "")
			{
				return;
			}
			try
			{
				AppModel.Singleton.RunScript(onOpenMenuActionCode, null, null, null, null, true, ScriptType.OnOpenMenu, null, null, true);
			}
			catch (Exception e)
			{
				DebugUtil.LogError("RunOnOpenMenuScript for ActionCode:" + onOpenMenuActionCode + ", exception:" + e.Message + ", stack:" + e.StackTrace);
			}

			if (!acfMenuTable.FINDFIRST())
			{
				throw new Exception("No MainMenu found!");
			}
		}


	}

}
