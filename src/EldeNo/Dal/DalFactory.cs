/*
 * Builds an in-memory page description (DalPage) from configuration tables. The page record
 * supplies the title, theme and open/close action codes. The first page element record supplies
 * the page type and element settings, tab records become DalTabs in Position order, and field
 * records become lines of fields, buttons, groups and web views. LoadDalPage is the public entry:
 * it calls AddDalElements, which calls AddDalTabs, which calls AddLinesAndFields once per tab and
 * passes a running field index along so ItemIndex keeps counting across tabs. The page's ThemeId
 * is set before any element loads, because color resolution and button initialisation read it;
 * missing records and unsupported option values raise exceptions.
 */
using LannoVex.UI;
using EldeNo.AppPropertyManagement;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.ImportedCode;
using EldeNo.Translation;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using System;
using System.Collections.Generic;
using System.Linq;
using static EldeNo.AppPropertyManagement.AppPropertyManager;

namespace EldeNo.Dal
{
    public class DalFactory
    {
        /// <summary>
        /// Returns a fully built page for pageCode; overridePageTheme of -1 means the theme stored
        /// on the page record is used, any other value replaces it.
        /// </summary>
        public static DalPage LoadDalPage(string pageCode, int overridePageTheme)
        {
            // The two demo codes return a bare page with no title, theme, elements or tabs, and
            // they skip the empty-code check and every table lookup.
            if (pageCode == "DEMOCARD" || pageCode == "DEMOLIST")
            {
                return new DalPage(pageCode);
            }
            if (string.IsNullOrEmpty(pageCode)) { throw new Exception(); }
            // The page is created before the page table is read so the title, theme and action
            // codes can be filled in from the same record.
            DalPage dalPage = new DalPage(pageCode);
            using (UITable BrarariaPageTable = new UITable("ACF Brararia Page"))
            {
                if (!BrarariaPageTable.GET(pageCode))
                {
                    throw new Exception("Pagecode '" + pageCode + "' not found");
                }
                dalPage.Title = DataBaseTranslation.TranslateField(BrarariaPageTable, "Description");
                // Both branches go through ParseBrarariaThemeOption, so the override is the same
                // kind of option value as the stored "Brararia Theme" column.
                if (overridePageTheme != -1) {
                    dalPage.ThemeId = PageThemeManager.ParseBrarariaThemeOption(overridePageTheme).ThemeId;
                }
                else {
                    dalPage.ThemeId = PageThemeManager.ParseBrarariaThemeOption(BrarariaPageTable.GETVALUE_INT("Brararia Theme")).ThemeId;
                }
                dalPage.OnOpenPageActionCode = BrarariaPageTable.GETVALUE_STRING("OnOpenPage Action Code");
                dalPage.OnClosePageActionCode = BrarariaPageTable.GETVALUE_STRING("OnClosePage Action Code");
            }
            // Elements are added only after ThemeId is set, because ConvertColorDefinition and the
            // button Init extension read the page's ThemeId while building items.
            AddDalElements(dalPage);
            return dalPage;
        }

        /// <summary>
        /// Reads only the first element record in the page's range, so a page has exactly one
        /// element; its Element Type decides the page type and any other value throws.
        /// </summary>
        static void AddDalElements(DalPage dalPage)
        {
            using (UITable BrarariaPageElementTable = new UITable("ACF Brararia Page Element"))
            {
                BrarariaPageElementTable.SETRANGE("Brararia Page Code", dalPage.Code);
                if (BrarariaPageElementTable.FINDFIRST())
                {
                    DalElement dalElement = new DalElement(dalPage);
                    switch (BrarariaPageElementTable.GETVALUE_INT("Element Type"))
                    {
                        // 44, 45 and 46 are the only accepted element types; any other value
                        // throws before the element is added to the page.
                        case 44:
                            dalPage.PageType = DalPage.BrarariaPageType.CardPage;
                            break;
                        case 45:
                            dalPage.PageType = DalPage.BrarariaPageType.ListPage;
                            break;
                        case 46:
                            dalPage.PageType = DalPage.BrarariaPageType.WebViewPage;
                            // Only web view pages read the action code, and it is reused below as
                            // the ActionCode of the synthetic full-screen web view.
                            dalPage.WebViewActionCode = BrarariaPageElementTable.GETVALUE_STRING("Web View Action Code");
                            break;
                        default:
                            throw new Exception("not supported page type");
                    }

                    dalPage.HasPageMenu = BrarariaMenuUtil.HasPageMenu(dalPage.Code, dalPage.PageType);
                    dalElement.LineNo = BrarariaPageElementTable.GETVALUE_INT("Line No.");
                    // The third argument is true only for list pages, so menu items are loaded in
                    // list mode or card mode to match the page type just decided.
                    var menuItems = BrarariaMenuUtil.LoadBrarariaPageElementMenuItems(dalPage.Code, dalElement.LineNo, dalPage.PageType == DalPage.BrarariaPageType.ListPage, false);
                    if (menuItems != null && menuItems.Any())
                    {
                        // Promoted items are those with a nonzero PromotedOptionValue and a
                        // non-empty action code, sorted ascending by that value; for example
                        // values 3, 0, 1 give the order 1, 3 and drop the 0. PromotedMenuItems is
                        // only assigned when at least one menu item exists.
                        dalPage.PromotedMenuItems = menuItems.Where(x => x.PromotedOptionValue != 0 && !string.IsNullOrEmpty(x.ActionCode)).OrderBy(x => x.PromotedOptionValue).ToList();
                        foreach (var item in dalPage.PromotedMenuItems)
                        {
                            // Promoted items with no icon get "actions" so each one has an icon to
                            // show.
                            item.Icon = string.IsNullOrEmpty(item.Icon) ? "actions" : item.Icon;
                        }
                    }

                    dalElement.TableName = BrarariaPageElementTable.GETVALUE_STRING("Table Name");
                    // The direct-link action passes a null action code, so it ends up as the
                    // padded script reference when a script ID is set and as an empty string
                    // otherwise.
                    dalElement.DirectLinkScriptAction = ConvertToAction(BrarariaPageElementTable.GETVALUE_INT("DirectLink Script ID"), null);
                    dalElement.ShortPressAction = ConvertToAction(BrarariaPageElementTable.GETVALUE_INT("Short Press Script ID"), BrarariaPageElementTable.GETVALUE_STRING("Short Press Action Code"));
                    dalElement.LongPressAction = ConvertToAction(BrarariaPageElementTable.GETVALUE_INT("Long Press Script ID"), BrarariaPageElementTable.GETVALUE_STRING("Long Press Action Code"));
                    dalElement.Readyonly = (bool)BrarariaPageElementTable.GETVALUE("Readonly");
                    dalElement.Width = BrarariaPageElementTable.GETVALUE_INT("Width");
                    // Passing 0 as the script ID means this value is always the action code text,
                    // or empty when that is null.
                    dalElement.OnAfterGetRecordActionCode = ConvertToAction(0, BrarariaPageElementTable.GETVALUE_STRING("OnAfterGetRecord Action Code"));
                    dalElement.IsTableLayout = (bool)BrarariaPageElementTable.GETVALUE("Table Layout");
                    // Edit mode starts as Deactivated and only list pages can change it below;
                    // card and web view pages keep Deactivated.
                    dalElement.ListPageEditMode = ElementFieldEnums.ListPageEditMode.Deactivated;

                    // old backwards readonly logic from before we had edit mode
                    if (dalPage.PageType == DalPage.BrarariaPageType.ListPage)
                    {
                        // When the "Default Mode on Open Page" column is missing, the list element
                        // is forced readonly instead of reading an edit mode.
                        if(BrarariaPageElementTable.CheckColumnExist("Default Mode on Open Page"))
                        {
                            dalElement.ListPageEditMode = (ElementFieldEnums.ListPageEditMode)BrarariaPageElementTable.GETVALUE_INT("Default Mode on Open Page");
                        }
                        else
                        {
                            dalElement.Readyonly = true;
                        }

                        // A readonly element always ends with edit mode Deactivated, even when the
                        // column asked for another mode.
                        if(dalElement.Readyonly)
                        {
                            dalElement.ListPageEditMode = ElementFieldEnums.ListPageEditMode.Deactivated;
                        }
                    }
                    

                    // Elements are keyed by the element's Line No.
                    dalPage.Elements.Add(dalElement.LineNo, dalElement);

                    // Web view pages skip the tab table and get a single "General" tab holding one
                    // line with one full-screen web view bound to the page's WebViewActionCode.
                    if (dalPage.PageType == DalPage.BrarariaPageType.WebViewPage) {
                        DalTab dalTab = new DalTab(dalElement);
                        dalElement.Tabs.Add("General", dalTab);

                        DalLine dalLine = new DalLine(dalTab);
                        dalLine.DalItems = new List<DalItem>() { new DalWebView(dalLine) { FieldName = "FullscreenWebView", ActionCode = dalPage.WebViewActionCode } };

                        dalTab.DalLines = new List<DalLine>() { dalLine };
                    }
                    else
                    {
                        // Card and list pages build their tabs and fields from the tab and field
                        // tables.
                        AddDalTabs(dalElement);
                    }
                    
                }
                else
                {
                    throw new Exception("no Page Element found");
                }
            }
        }

        /// <summary>
        /// Adds a DalTab for each tab record of the element's page in Position order, keeping only
        /// tabs that end up with at least one visible item.
        /// </summary>
        static void AddDalTabs(DalElement dalElement)
        {
            // The element's parent page code is what tab records are filtered on; despite the
            // variable name it is not a table name.
            string sourceTable = dalElement.Parent.Code;

            using (UITable BrarariaPageElementTab = new UITable("ACF Brararia Page Element Tab"))
            {
                BrarariaPageElementTab.SetSortBySingleColumnName("Position");
                BrarariaPageElementTab.SETRANGE("Brararia Page Code", sourceTable);
                // Running ItemIndex shared across all tabs of the element and advanced through
                // AddLinesAndFields.
                int fieldIndex = 0;
                if (BrarariaPageElementTab.FINDFIRST())
                {
                    do
                    {
                        DalTab dalTab = new DalTab(dalElement)
                        {
                            Title = DataBaseTranslation.TranslateField(BrarariaPageElementTab, "Title"),
                            Code = BrarariaPageElementTab.GETVALUE_STRING("Code"),
                            Position = BrarariaPageElementTab.GETVALUE_INT("Position")
                        };

                        // The element's table name is passed as the source table, so
                        // AddLinesAndFields opens the same table for both its source and data-type
                        // lookups.
                        AddLinesAndFieldsResult res = AddLinesAndFields(dalTab, dalElement.TableName, fieldIndex);

                        // A tab is kept only when it has at least one visible counted item; a tab
                        // with 0 items (0 = 0) or with 3 items all hidden (3 = 3) is dropped. The
                        // running index advances only for kept tabs, so a dropped tab's indices
                        // are handed out again to the next tab.
                        if (!res.FieldCount.Equals(res.InvisibleFieldCount))
                        {
                            fieldIndex = res.FieldIndex;
                            dalElement.Tabs.Add(dalTab.Code, dalTab);
                        }
                        

                    } while (BrarariaPageElementTab.NEXT() != 0);
                }
            }
        }

        /// <summary>
        /// Fills one tab with lines and items from its field records in Position order and returns
        /// the next free item index, how many items were added and how many of them are hidden.
        /// </summary>
        static AddLinesAndFieldsResult AddLinesAndFields(DalTab tab, string sourceTable, int fieldIndex)
        {
            int invisibleCount = 0;
            int fieldCount = 0;

            // Chooses between the card and list theme properties for every color resolved below.
            bool isCardpage = tab.Parent.Parent.PageType == DalPage.BrarariaPageType.CardPage;

            // The metadata table holds the field records; SobjTable resolves real column names;
            // GTable is used to check column existence, translate captions and read option
            // mappings, lengths and data types.
            using (UITable TableMetadata = new UITable("ACF Brararia Page Element Field"))
            using (UITable SobjTable = new UITable(sourceTable))
            using (UITable GTable = new UITable(tab.Parent.TableName))
            {
                TableMetadata.SETRANGE("Brararia Page Code", tab.Parent.Parent.Code);
                TableMetadata.SETRANGE("Code", tab.Code);
                // Records marked as web ID fields are excluded, and the Visibility filter limits
                // records to options 0 and 1.
                TableMetadata.SETRANGE("Web ID Field", false);
                TableMetadata.SETFILTER("Visibility", "0..1");
                TableMetadata.SETCURRENTKEY("Position");
                TableMetadata.ASCENDING(true);
                if (TableMetadata.FINDFIRST())
                {
                    DalLine dalLine = null;
                    bool breakLine = false;
                    do
                    {
                        bool linkWithPreviousField = (bool)TableMetadata.GETVALUE("Link with Previous Field");

                        // Non-table list layouts start a new line after a field whose "Line Break
                        // after Field" is set. Every other layout starts a new line unless the
                        // field is linked to the previous one. For example, in a list with flags
                        // A=false, B=true, C=false, A and B share a line and C starts a new one.
                        if (tab.Parent.Parent.PageType == DalPage.BrarariaPageType.ListPage && !tab.Parent.IsTableLayout)
                        {
                            if (breakLine || dalLine == null)
                            {
                                dalLine = new DalLine(tab);
                                tab.DalLines.Add(dalLine);
                            }
                            breakLine = (bool)TableMetadata.GETVALUE("Line Break after Field");
                        }
                        else if (!linkWithPreviousField || dalLine == null)
                        {
                            dalLine = new DalLine(tab);
                            tab.DalLines.Add(dalLine);
                        }

                        DalItem item = null;
                        DalField field = null;
                        DalButton button = null;
                        DalWebView dalWebView = null;
                        int type = TableMetadata.GETVALUE_INT("Type");
                        // Types 0 to 4 are the only accepted values, so item is never null once
                        // the switch below has run.
                        if (type != 0 && type != 2 && type != 1 && type != 3 && type != 4)
                        {
                            throw new Exception("Unknown BrarariaPageElementField.Type! Value: " + type);
                        }
                        else
                        {
                            switch (type)
                            {
                                case 0:
                                case 2: //designservice style option field = save 2x the number as one field 
                                    // Both 0 and 2 produce a DalField and are handled the same way
                                    // for the rest of this method.
                                    item = field = new DalField(dalLine);
                                    break;
                                case 1:
                                    item = button = new DalButton(dalLine);
                                    break;
                                case 3:
                                    item = new DalItem(dalLine, ElementFieldEnums.ItemType.Group);
                                    break;
                                case 4:
                                    item = dalWebView = new DalWebView(dalLine);
                                    break;
                                default:
                                    break;
                            }
                        }

                        // only add DalFields for existing columnnames
                        if ((type != 0 && type != 2 ) || GTable.CheckColumnExist(TableMetadata.GETVALUE_STRING("NAV Field Name")))
                        {
                            // The index is taken before it is incremented, so items are numbered
                            // 0, 1, 2 and so on across the page's tabs.
                            item.ItemIndex = fieldIndex++;
                            fieldCount++;
                            item.LinkWithPreviousField = linkWithPreviousField;
                            item.LineBreakAfterField = (bool)TableMetadata.GETVALUE("Line Break after Field");
                            dalLine.DalItems.Add(item);
                            string caption = DataBaseTranslation.TranslateField(TableMetadata, "APEF Field Caption", GTable, TableMetadata.GETVALUE_STRING("NAV Field Name"));
                            item.AddCaption = (bool)TableMetadata.GETVALUE("Add Caption");
                            // A null translation becomes an empty caption, so later checks can
                            // compare against "".
                            item.Caption = caption ?? "";
                            // Visibility 0 makes the item visible; 1 only counts it as hidden and
                            // leaves Visible at whatever DalItem starts with.
                            switch (TableMetadata.GETVALUE_INT("Visibility"))
                            {
                                case 0:
                                    item.Visible = true;
                                    break;
                                case 1:
                                    invisibleCount++;
                                    break;
                                default:
                                    break;
                            }
                            // Only alignments 0 and 1 are mapped; any other value leaves the
                            // default alignment.
                            switch (TableMetadata.GETVALUE_INT("Table Alignment"))
                            {
                                case 0:
                                    item.HorizontalContentAlignment = ElementFieldEnums.HorizontalContentAlignment.Left;
                                    break;
                                case 1:
                                    item.HorizontalContentAlignment = ElementFieldEnums.HorizontalContentAlignment.Right;
                                    break;
                                default:
                                    break;
                            }
                            item.Width = TableMetadata.GETVALUE_INT("Width");
                            item.ImageMaxHeight = TableMetadata.GETVALUE_INT("Image Max Height");
                            item.ImageMaxWidth = TableMetadata.GETVALUE_INT("Image Max Width");
                            // Zero in the table means unset, so image limits fall back to 300 high
                            // and 400 wide.
                            item.ImageMaxHeight = item.ImageMaxHeight == 0 ? 300 : item.ImageMaxHeight;
                            item.ImageMaxWidth = item.ImageMaxWidth == 0 ? 400 : item.ImageMaxWidth;

                            // A nonzero OnClick Script ID wins over the Button Action Code.
                            item.ClickActionCode = ConvertToAction(TableMetadata.GETVALUE_INT("OnClick Script ID"), TableMetadata.GETVALUE_STRING("Button Action Code"));

                            // A readonly element forces only real fields to readonly; buttons,
                            // groups and web views still take their value from the record's
                            // Readonly option.
                            if (tab.Parent.Readyonly && field != null)
                            {
                                item.IsReadOnly = true;
                            }
                            else
                            {
                                item.IsReadOnly = TableMetadata.GETVALUE_INT("Readonly") == 0;
                            }

                            // Optional columns are checked first so records from a table without
                            // them still load; when "Do not select content on focus" is absent the
                            // default is true.
                            if (TableMetadata.CheckColumnExist("Show in Edit View"))
                            {
                                item.ShowInEditView = (bool)TableMetadata.GETVALUE("Show in Edit View");
                            }

                            if (TableMetadata.CheckColumnExist("Do not select content on focus"))
                            {
                                item.DoNotSelectContentOnFocus = (bool)TableMetadata.GETVALUE("Do not select content on focus");
                            }
                            else
                            {
                                item.DoNotSelectContentOnFocus = true;
                            }

                            item.FieldName = TableMetadata.GETVALUE_STRING("Field Name");

                            if (type == 0 || type == 2) //careful here. change nav Script if you change this
                            {
                                string navFieldName = TableMetadata.GETVALUE_STRING("NAV Field Name");
                                // The data source name is the real column name that SobjTable
                                // reports for the NAV field name, not the configured name itself.
                                item.DataSourceFieldName = SobjTable.GetRealColumnName(navFieldName);
                            }

                            if (TableMetadata.CheckColumnExist("Next fieldname on enter"))
                            {
                                item.OnEnterNextFieldName = TableMetadata.GETVALUE_STRING("Next fieldname on enter");
                            }

                            if (TableMetadata.CheckColumnExist("Script on enter"))
                            {
                                item.OnEnterScript = TableMetadata.GETVALUE_STRING("Script on enter");
                            }

                            item.Bold = (bool)TableMetadata.GETVALUE("Bold");
                            item.FontSizeInPercent = TableMetadata.GETVALUE_INT("Font Size %");
                            // A font size of 0 or below falls back to 100 percent.
                            item.FontSizeInPercent = item.FontSizeInPercent > 0 ? item.FontSizeInPercent : 100;

                            // Label color is only set when the column exists; the background color
                            // always resolves, falling back to the theme value when the text is
                            // empty.
                            if (TableMetadata.CheckColumnExist("Label Color"))
                            {
                               item.LabelColor = ConvertColorDefinition(tab.Parent.Parent, isCardpage ? PropertyName.FieldLabelColorCard : PropertyName.FieldLabelColorList, TableMetadata.GETVALUE_STRING("Label Color"));
                            }
                            item.BackgroundColor = ConvertColorDefinition(tab.Parent.Parent, isCardpage ? PropertyName.FieldBackgroundColorCard : PropertyName.FieldBackgroundColorList, TableMetadata.GETVALUE_STRING("Field Background Color"));

                            // Web view settings are read only for web view items and only when the
                            // "Web View Width" column exists; the height is raised to at least 1.
                            if (dalWebView != null && TableMetadata.CheckColumnExist("Web View Width") ) {
                                dalWebView.NavFieldName = TableMetadata.GETVALUE_STRING("NAV Field Name");
                                dalWebView.WidthOptions = (DalWebView.WebViewWidthOptions)TableMetadata.GETVALUE_INT("Web View Width");
                                dalWebView.Height = (double)TableMetadata.GETVALUE("Height");
                                dalWebView.ActionCode = TableMetadata.GETVALUE_STRING("Web View Action Code");
                                if (dalWebView.Height < 1) { 
                                    dalWebView.Height = 1; 
                                }
                            }

                            if (field != null)
                            {
                                field.NavFieldName = TableMetadata.GETVALUE_STRING("NAV Field Name");

                                // A field without a NAV field name throws, naming the configured
                                // Field Name so the record can be found.
                                if (field.NavFieldName == string.Empty)
                                {
                                    throw new Exception("[NAV Field Name] can't be empty. Field: " + TableMetadata.GETVALUE_STRING("Field Name"));
                                }

                                int pickedFieldLayout = TableMetadata.GETVALUE_INT("Field Layout");
                                // Layout values outside the FieldLayout enum throw instead of
                                // being cast to an undefined enum value.
                                if (!Enum.IsDefined(typeof(ElementFieldEnums.FieldLayout), pickedFieldLayout))
                                {
                                    throw new Exception("This Type Option-Value is not implemented: " + pickedFieldLayout);
                                }
                                field.FieldLayout = (ElementFieldEnums.FieldLayout)pickedFieldLayout;
                                // Picture layouts get vertical alignment value 2; every other
                                // layout gets 0.
                                item.VerticalContentAlignment = (ElementFieldEnums.VerticalContentAlignment)(field.FieldLayout == ElementFieldEnums.FieldLayout.Picture ? 2 : 0);

                                // Height stays 0 unless the layout is TextArea and the Height
                                // column exists.
                                field.Height = 0;
                                if (field.FieldLayout == ElementFieldEnums.FieldLayout.TextArea && TableMetadata.CheckColumnExist("Height"))
                                {
                                    field.Height = (double)TableMetadata.GETVALUE("Height");
                                }
                                field.FormatString = null;

                                // Option columns carry a value-to-caption mapping so the stored
                                // option numbers can be shown as text.
                                if (GTable.ColumnIsNAVOptionType(field.NavFieldName))
                                {
                                    field.IsOptionField = true;
                                    field.OptionMapping = GTable.GetNAVOptionMLCaptionMapping(field.NavFieldName);
                                }

                                int dataType = GTable.GetVirtualColumnType(field.NavFieldName);
                                // Only text and code columns get a maximum length and the
                                // capital-letters input flag.
                                if (dataType == (int)UITable.ColumnType.TextVariable || dataType == (int)UITable.ColumnType.CodeVariable)
                                {
                                    field.MaxFieldLength = GTable.GetColumnLength(field.NavFieldName);
                                    field.InputWithCapitalLetters = GTable.GetColumnInputWithCapitalLetters(field.NavFieldName);
                                }

                                // Values 0 to 7 map one to one onto the wildcard search modes;
                                // other values leave WildcardSearch at its default.
                                switch (TableMetadata.GETVALUE_INT("Wildcard Search"))
                                {
                                    case 0:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseInsensitiveBothWildcards;
                                        break;
                                    case 1:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseInsensitiveRightWildcard;
                                        break;
                                    case 2:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseInsensitiveLeftWildcard;
                                        break;
                                    case 3:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseInsensitiveNoWildcard;
                                        break;
                                    case 4:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseSensitiveBothWildcards;
                                        break;
                                    case 5:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseSensitiveRightWildcard;
                                        break;
                                    case 6:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseSensitiveLeftWildcard;
                                        break;
                                    case 7:
                                        field.WildcardSearch = ElementFieldEnums.WildcardSearch.CaseSensitiveNoWildcard;
                                        break;
                                    default:
                                        break;
                                }
                                field.FilterAllowed = (bool)TableMetadata.GETVALUE("Filter allowed");

                                // Page filtering and sorting are turned on by the first field that
                                // allows them and are never turned off again by later fields.
                                if (!tab.Parent.Parent.HasPageFilter && field.FilterAllowed)
                                {
                                    tab.Parent.Parent.HasPageFilter = field.FilterAllowed;
                                }
                                field.SortingAllowed = (bool)TableMetadata.GETVALUE("Sorting allowed");

                                if(!tab.Parent.Parent.HasPageSort && field.SortingAllowed)
                                {
                                    tab.Parent.Parent.HasPageSort = field.SortingAllowed;
                                }

                                field.DecimalPrecisionEdit = TableMetadata.GETVALUE_INT("Decimal Precision Edit");
                                field.TextColor = ConvertColorDefinition(tab.Parent.Parent, isCardpage ? PropertyName.FieldTextColorCard : PropertyName.FieldTextColorList, TableMetadata.GETVALUE_STRING("Field Font Color"));

                                // On list pages, e-mail, phone and URL fields shown in edit view
                                // get a launch button appended right after them on the same line,
                                // sharing their data source and using the field's text color for
                                // the icon.
                                if(tab.Parent.Parent.PageType == DalPage.BrarariaPageType.ListPage && item.ShowInEditView)
                                {
                                    string launchIcon = "";
                                    switch (field.FieldLayout)
                                    {
                                        case ElementFieldEnums.FieldLayout.EMail:
                                            launchIcon = "mail";
                                            break;
                                        case ElementFieldEnums.FieldLayout.Phone:
                                            launchIcon = "phone";
                                            break;
                                        case ElementFieldEnums.FieldLayout.Url:
                                            launchIcon = "link";
                                            break;
                                    }

                                    if (!string.IsNullOrEmpty(launchIcon))
                                    {
                                        // The launch button is created on the field's line, is not
                                        // counted and gets no ItemIndex, so it does not affect the
                                        // tab's visible or total counts.
                                        dalLine.DalItems.Add(new DalLaunchButton(item.Parent)
                                        {
                                            DataSourceFieldName = item.DataSourceFieldName,
                                            FieldName = item.FieldName + "_launch",
                                            LinkWithPreviousField = true,
                                            Icon = launchIcon,
                                            ShowInEditView = item.ShowInEditView,
                                            IconColor = field.TextColor,
                                            IsLaunchButton = true,
                                            NavFieldName = item.NavFieldName,
                                            FieldLayout = field.FieldLayout,
                                            Visible = true
                                        });
                                    }
                                    
                                }
                            }
                            else if (button != null)
                            {
                                // Buttons resolve background, icon and text colors from the button
                                // theme properties, with card or list variants chosen by page
                                // type.
                                button.Icon = TableMetadata.GETVALUE_STRING("Button Icon");
                                button.BackgroundColor = ConvertColorDefinition(tab.Parent.Parent, isCardpage ? PropertyName.ButtonBackgroundCard : PropertyName.ButtonBackgroundList, TableMetadata.GETVALUE_STRING("Button Background Color"));
                                button.IconColor = ConvertColorDefinition(tab.Parent.Parent, isCardpage ? PropertyName.ButtonIconCard : PropertyName.ButtonIconList, TableMetadata.GETVALUE_STRING("Button Icon Color"));
                                button.TextColor = ConvertColorDefinition(tab.Parent.Parent, isCardpage ? PropertyName.ButtonFontCard : PropertyName.ButtonFontList, TableMetadata.GETVALUE_STRING("Field Font Color"));
                                // For buttons, AddCaption is replaced by whether the translated
                                // caption is non-empty, whatever the "Add Caption" column held.
                                button.AddCaption = caption != "";
                            }
                        }
                    } while (TableMetadata.NEXT() != 0);
                }
            }
            // FieldIndex is the next unused index, which AddDalTabs carries into the next tab only
            // if this tab is kept.
            return new AddLinesAndFieldsResult { FieldIndex = fieldIndex, InvisibleFieldCount = invisibleCount, FieldCount = fieldCount };
        }

        /// <summary>
        /// Turns a script ID or an action code into one action string; a nonzero script ID always
        /// wins, and with ID 0 a null action code becomes an empty string.
        /// </summary>
        static string ConvertToAction(int scriptId, string actionCode)
        {
            if (scriptId != 0)
            {
                // The ID is zero-padded to ten digits after the prefix; for example 42 becomes
                // "#ANVSCRPT#0000000042".
                return "#ANVSCRPT#" + scriptId.ToString().PadLeft(10, '0');
            }
            else 
            {
                return actionCode ?? string.Empty;
            }
        }

        /// <summary>
        /// Resolves a configured color string against the page theme: empty text gives the theme
        /// value for propertyName, text containing '#' is parsed as hex, text naming a theme
        /// property gives that property's color, and anything else gives the theme value.
        /// </summary>
        static BrarariaColor ConvertColorDefinition(DalPage dalPage, PropertyName propertyName, string val)
        {
            // The theme value for the given property is read up front as the fallback for empty or
            // unrecognised input, with transparent white used when it cannot be parsed.
            BrarariaColor themeColorBackup = BrarariaColor.FromHex(AppPropertyManager.Instance.GetThemePropertyValue(dalPage.ThemeId, propertyName), BrarariaColor.ConstTransparentWhite, useFallbackColorOnParseFail: false);
            if (string.IsNullOrEmpty(val)) { return themeColorBackup; }
            if (val.Contains("#"))
            {
                BrarariaColor col = BrarariaColor.FromHex(val, BrarariaColor.ConstRed, useFallbackColorOnParseFail: false);
                // Only a hex value that parsed successfully is marked as defined by the page
                // configuration; a failed parse returns the red fallback without that mark.
                if (!col.IsFallback)
                {
                    col.IsDalDefined = true;
                }
                return col;

            }
            else if (AppPropertyManager.Instance.IsThemeProperty(dalPage.ThemeId, val))
            {
                return BrarariaColor.FromHex(AppPropertyManager.Instance.GetThemePropertyValue(dalPage.ThemeId, val), BrarariaColor.ConstTransparentWhite, useFallbackColorOnParseFail: false);
            }
            return themeColorBackup;
        }
    }
}
