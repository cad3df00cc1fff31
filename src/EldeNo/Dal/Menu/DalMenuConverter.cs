/*
 * Builds one DalMenu from flat menu data or sortable fields; the constructor seeds a single first
 * section, and each Convert method fills that same instance and returns it. The main menu is split
 * into sections at items with an empty action code. The sub menu is nested: such items become
 * entries whose SubMenu holds their children, matched by SortingText prefix and level,
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brararia.AppTranslation;
using EldeNo.CrossPlatformManagers;
using EldeNo.Dal.Page;
using EldeNo.ImportedCode;
using EldeNo.Model;

namespace EldeNo.Dal.Menu
{
    class DalMenuConverter
    {
        /// <summary>
        /// The single menu every Convert call adds to, so calling a Convert method again appends to
        /// the same tree.
        /// </summary>
        readonly DalMenu _dalMenu;

        public DalMenuConverter(string firstLevelTranslationDescriptionCode = null, string firstLevelExplicitDescription = null)
        {
            _dalMenu = new DalMenu
            {
                Sections = new List<DalMenuGroup>
                {
                    new DalMenuGroup
                    {
                        // A translation code takes precedence over an explicit caption; with
                        // neither, the first section's caption is empty.
                        Caption = firstLevelTranslationDescriptionCode != null
                            ? AppModel.Singleton.TranslationsHelper.TranslateDbTextConstantCode(firstLevelTranslationDescriptionCode)
                            : firstLevelExplicitDescription ?? ""
                    }
                }
            };
        }

        /// <summary>
        /// An item whose action code is exactly empty opens a new section captioned by its
        /// description, and the items after it join that section; items before the first such
        /// header go to the seeded section. E.g. [A, Header, B] gives sections [first: A] and
        /// [Header: B]. Levels are ignored here.
        /// </summary>
        public DalMenu ConvertMainMenuToDalModel(BrarariaMenuData flatMenuStructure)
        {
            // Null only after Destroy has cleared the sections; entries are then dropped until a
            // header item creates a new section.
            var currentGroup = _dalMenu.Sections.FirstOrDefault();

            // Process menu entries
            foreach (var menuItem in flatMenuStructure.Items)
            {
                // if current menu item contains no action code -> create a new group
                if (menuItem.ActionCode == "")
                {
                    var newGroup = new DalMenuGroup
                    {
                        Caption = menuItem.Description
                    };
                    _dalMenu.Sections.Add(newGroup);
                    currentGroup = newGroup;
                    continue;
                }
                // otherwise the current menu entry belongs to the current group
                if (currentGroup == null) continue;
                if (currentGroup.Entries == null)
                {
                    currentGroup.Entries = new List<DalMenuEntry>
                    {
                        CreateDalMenuEntry(menuItem)
                    };
                }
                else
                {
                    currentGroup.Entries.Add(CreateDalMenuEntry(menuItem));
                }
            }
            return _dalMenu;
        }

        /// <summary>
        /// Only level-0 items are placed directly, all into the seeded first section; any of them
        /// with an empty action code also becomes a group entry whose children CreateDalMenuGroup
        /// attaches. A null Items list leaves the menu unchanged.
        /// </summary>
        public DalMenu ConvertSubMenuToDalModel(BrarariaMenuData flatMenuStructure)
        {
            var currentGroup = _dalMenu.Sections.FirstOrDefault();

            // Process menu entries
            if (flatMenuStructure.Items == null) return _dalMenu;
            var firstLevelMenuItems = flatMenuStructure.Items.Where(x => x.Level == 0);
            foreach (var menuItem in firstLevelMenuItems)
            {
                var currentEntry = AddNewDalMenuEntry(currentGroup, menuItem);

                if (menuItem.ActionCode != "") continue;
                CreateDalMenuGroup(flatMenuStructure, currentEntry, menuItem);
            }
            return _dalMenu;
        }

        /// <summary>
        /// Adds to the entry's SubMenu a group captioned like the item, fills it with direct
        /// children and recurses into any child that is itself a header.
        /// </summary>
        private void CreateDalMenuGroup(BrarariaMenuData flatMenuStructure, DalMenuEntry currentEntry, BrarariaMenuDataItem currentItem)
        {
            var dalMenuGroup = new DalMenuGroup
            {
                Caption = currentItem.Description,
            };

            if (currentEntry.SubMenu == null)
            {
                currentEntry.SubMenu = new List<DalMenuGroup>
                {
                    dalMenuGroup
                };
            }
            else
            {
                currentEntry.SubMenu.Add(dalMenuGroup);
            }

            // A child's joined SortingText must start with the parent's plus a dot, and its level
            // must be exactly one deeper; e.g. parent "2" at level 0 takes "2.1" at level 1 but
            // not "2.1.3" or "21".
            foreach (var subMenuDataItem in flatMenuStructure.Items.Where(x => string.Join(".", x.SortingText).StartsWith(string.Join(".", currentItem.SortingText) + ".", StringComparison.Ordinal)
                                                                               && x.Level == currentItem.Level + 1).ToArray())
            {
                var entry = AddNewDalMenuEntry(dalMenuGroup, subMenuDataItem);
                if (subMenuDataItem.ActionCode != "") continue;
                // recursion to way-down to the last hierarchical step
                CreateDalMenuGroup(flatMenuStructure, entry, subMenuDataItem);
            }
        }

        /// <summary>
        /// Marks the entry as a group entry when its action code is empty, appends it (creating
        /// Entries on first use) and returns it so callers can attach a SubMenu.
        /// </summary>
        private DalMenuEntry AddNewDalMenuEntry(DalMenuGroup currentGroup, BrarariaMenuDataItem menuItem)
        {
            var entryToAdd = CreateDalMenuEntry(menuItem, menuItem.ActionCode == "");
            if (currentGroup.Entries == null)
            {
                currentGroup.Entries = new List<DalMenuEntry>
                {
                    entryToAdd
                };
            }
            else
            {
                currentGroup.Entries.Add(entryToAdd);
            }
            return entryToAdd;
        }

        /// <summary>
        /// Empty or null descriptions are captioned "[empty]"; the other values are taken from the
        /// item as they are.
        /// </summary>
        private DalMenuEntry CreateDalMenuEntry(BrarariaMenuDataItem menuItem, bool isGroupEntry = false)
        {
            return new DalMenuEntry
            {
                Caption = string.IsNullOrEmpty(menuItem.Description) ? "[empty]" : menuItem.Description,
                ClickActionCode = menuItem.ActionCode,
                BackgroundColor = menuItem.BackgroundColor,
                IconColor = menuItem.IconColor,
                TextColor = menuItem.TextColor,
                Icon = menuItem.Icon,
                IsGroupEntry = isGroupEntry,
                ExtendedEntryInfo = menuItem.ExtendedEntryInfo,
                FillFitIcon = menuItem.FillFitIcon
            };
        }


        /// <summary>
        /// Appends one group entry per field, in order, to the first section; each opens a
        /// sub-group captioned by the field, holding an ascending and a descending DalSortEntry
        /// bound to the field's NavFieldName. A null list leaves the menu unchanged.
        /// </summary>
        public DalMenu ConvertSortableDalFieldsToDalModel(List<DalField> dalFields)
        {
            var currentGroup = _dalMenu.Sections.FirstOrDefault();
            if (dalFields == null) return _dalMenu;
            foreach (var dalSortEntry in 
                        dalFields.Select
                        (
                            dalField => new DalSortEntry
                            {
                                Caption = dalField.Caption,
                                IsGroupEntry = true,
                                SubMenu = new List<DalMenuGroup>
                                {
                                    new DalMenuGroup
                                    {
                                        Caption = dalField.Caption,
                                        Entries = new List<DalMenuEntry>
                                        {
                                            new DalSortEntry
                                            {
                                                // Only the ascending entry sets IsAscending; the
                                                // descending one keeps the default false.
                                                Caption = DataBaseTextConstant.LISTSORTASCTEXT,
                                                NavFieldName = dalField.NavFieldName,
                                                IsAscending = true
                                            },
                                            new DalSortEntry
                                            {
                                                Caption = DataBaseTextConstant.LISTSORTDESCTEXT,
                                                NavFieldName = dalField.NavFieldName
                                            }
                                        }
                                    }
                                }
                            })
                    )
            {
                if (currentGroup == null) continue;
                if (currentGroup.Entries == null)
                {
                    currentGroup.Entries = new List<DalMenuEntry>
                    {
                        dalSortEntry
                    };
                }
                else
                {
                    currentGroup.Entries.Add(dalSortEntry);
                }
            }
            return _dalMenu;
        }

        /// <summary>
        /// The DalMenu returned by the Convert methods is this same object, so callers holding it
        /// see it emptied.
        /// </summary>
        public void Destroy()
        {
            _dalMenu?.Destroy();
        }
    }
}
