using System;
using System.Collections.Generic;
using System.Linq;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;

namespace EldeNo.ComplexDataTypes
{
    /// <summary>
    /// Column widths for one list row, computed for both orientations so the layout survives a
    /// rotation without recalculating.
    /// </summary>
    public class ListTableLayoutViewRowLayout
    {
        public ListTableLayoutViewRowLayout()
        {
            ListTableColumnLayout = new List<TableColumnLayout>();
        }
        public double MaxLandscapeWidth;
        public double MaxPortraitWidth;
        public string TempAccessibilityIdentifier;
        public readonly List<TableColumnLayout> ListTableColumnLayout;

        public class TableColumnLayout
        {
            public TableColumnLayout()
            {
                ListDalItemControls = new List<DalItemControl>();
            }
            public double RelativeWidth;
            public double PortraitWidth;
            public double LandscapeWidth;
            public readonly List<DalItemControl> ListDalItemControls;

            public class DalItemControl
            {
                public DalItem ControlDalItem;
                public double RelativeWidth;
                public double OrientationWidth;
               
                /// <summary>
                /// A control width of 0 counts as 5 characters; a button with a caption always
                /// counts as 10, whatever its own width.
                /// </summary>
                public double Width
                {
                    get
                    {
                        // action buttons with a caption have a width of 10
                        if(ControlDalItem is DalButton dalButton)
                        {
                            if (dalButton.AddCaption)
                                return 10d;
                            return ControlDalItem.Width == 0 ? 5 : ControlDalItem.Width;
                        }
                        return ControlDalItem.Width == 0 ? 5 : ControlDalItem.Width;
                    }
                }
            }
        }

        /// <summary>
        /// Collect all controls from all pages and calculate the maximum width of the row.
        /// </summary>
        public static double CollectAllControlsAndCalcMaxWidthValues(ListPageModel listPageModel,
            System.Drawing.Size screenSize,
            bool isPortrait,
            double currentScaleFactor,
            double spaceBetweenColumns = 1, double rightMargin = 14)
        {
            // Pixels per character unit before scaling; landscape uses this plus 2.
            int oneCaracterTextWidthLandscape = 30;
            int buttonCaptionMultiplicator = 12;

            // The longer screen side is the landscape width regardless of the current orientation.
            int maxScreenWidth = screenSize.Width;

                if (maxScreenWidth < screenSize.Height)
                    maxScreenWidth = screenSize.Height;

            var result = new ListTableLayoutViewRowLayout();

            // Only the first element's first tab is read; each DalLine there becomes one table
            // column.
            foreach (var dalLine in listPageModel.Dal.Elements.Values.First().Tabs.Values.First().DalLines)
            {
                var tableColumn = new TableColumnLayout();
                // do not use the DalLine directly, because it contains controls that are not visible
                foreach (var dalItem in dalLine.DalItems.Where(x => x.Visible && !x.LinkWithPreviousField))
                {
                    tableColumn.ListDalItemControls.Add(new TableColumnLayout.DalItemControl()
                    {
                        ControlDalItem = dalItem
                    });


                }

                // Example: two text controls of width 5 and 10 at scale 1 give 15 * 30 = 450
                // portrait pixels.
                tableColumn.PortraitWidth =
                    tableColumn.ListDalItemControls.Where(x => !(x.ControlDalItem is DalButton)).Sum(x => x.Width) *
                    oneCaracterTextWidthLandscape * currentScaleFactor;
                // Buttons are sized by icon and caption, not by their character width: an icon
                // adds 50, and a caption adds 12 per character, all times the scale factor.
                tableColumn.PortraitWidth += tableColumn.ListDalItemControls.Where(x => x.ControlDalItem is DalButton).Sum(x =>
                {
                    var dalButton = x.ControlDalItem as DalButton;
                    double width = 0;
                    if (dalButton != null && !string.IsNullOrEmpty(dalButton.Icon))
                        width = 50; // because of Icon 25 Square

                    if (dalButton != null && dalButton.AddCaption)
                        width += dalButton.Caption.Length * buttonCaptionMultiplicator; // because of Text for Action Button in Portrait like "Blood Glucose"

                    return width * currentScaleFactor;
                });

                // Same 15-character example in landscape: 15 * 32 = 480 pixels at scale 1.
                tableColumn.LandscapeWidth = tableColumn.ListDalItemControls.Where(x => !(x.ControlDalItem is DalButton)).Sum(x => x.Width) *
                    (oneCaracterTextWidthLandscape + 2) * currentScaleFactor; // +2 for more space between columns in Landscape Mode
                tableColumn.LandscapeWidth += tableColumn.ListDalItemControls.Where(x => x.ControlDalItem is DalButton).Sum(x =>
                {
                    var dalButton = x.ControlDalItem as DalButton;
                    double width = 0;
                    if (dalButton != null && !string.IsNullOrEmpty(dalButton.Icon))
                        width = 50; // because of Icon 50 Square

                    if (dalButton != null && dalButton.AddCaption)
                        width += dalButton.Caption.Length * buttonCaptionMultiplicator; // because of Text for Action Button in Landscape  

                        return width * currentScaleFactor;
                });

                result.ListTableColumnLayout.Add(tableColumn);
            }

            // Each column adds spaceBetweenColumns, so three columns of 480 with the default 1
            // give 1443.
            result.MaxLandscapeWidth = result.ListTableColumnLayout.Sum(xx => xx.LandscapeWidth + spaceBetweenColumns);
            // spread the remaining space over all columns if the table is not wide enough
            if (result.MaxLandscapeWidth >= maxScreenWidth)
            {
                result.MaxLandscapeWidth += rightMargin; // to prevent the last column to be hidden behind the scrollbar or part of the screen
            }
            else
            {
                // Example: screen 1920, content 1443 and margin 14 leave 463, so each of three
                // columns grows by about 154.3. With no columns this divides by zero, which gives
                // Infinity or NaN for the double.
                double remainingScreenSpace = (maxScreenWidth - result.MaxLandscapeWidth -
                                               rightMargin) / result.ListTableColumnLayout.Count();

                // adapt all columns for space between the columns
                foreach (var column in result.ListTableColumnLayout)
                {
                    column.LandscapeWidth += remainingScreenSpace;
                }

                // After spreading, the table fills exactly the screen width, with the right margin
                // taken out of the columns.
                result.MaxLandscapeWidth = maxScreenWidth;
            }

            // ... same for the Portrait Mode
            int minScreenHeight = screenSize.Height; // screenSize is quite different in landscape than in portrait mode
            // The shorter screen side is treated as the portrait width.
            if (minScreenHeight > screenSize.Width)
                minScreenHeight = screenSize.Width;

            result.MaxPortraitWidth = result.ListTableColumnLayout.Sum(xx => xx.PortraitWidth + spaceBetweenColumns);
            if (result.MaxPortraitWidth >= minScreenHeight)
            {
                result.MaxPortraitWidth += rightMargin; // to prevent the last column to be hidden behind the scrollbar or part of the screen
            }
            else
            {
                double remainingScreenSpace = (minScreenHeight - result.MaxPortraitWidth - rightMargin) /
                                              result.ListTableColumnLayout.Count();

                // adapt all columns for space between the columns
                foreach (var column in result.ListTableColumnLayout)
                {
                    column.PortraitWidth += remainingScreenSpace;
                }

                result.MaxPortraitWidth = minScreenHeight;
            }

            // now set the relative width of each column
            foreach (var tableColumn in result.ListTableColumnLayout)
            {
                // This is the column's share of the total landscape width, from 0 to 1. It is
                // landscape-based even in portrait.
                tableColumn.RelativeWidth = (100 / result.MaxLandscapeWidth) * tableColumn.LandscapeWidth / 100;

                // set the relative with and the first available width for each control
                tableColumn.ListDalItemControls.AsParallel().ForAll(obj => obj.RelativeWidth = tableColumn.RelativeWidth);
                // Every control in a column gets the column width for the current orientation.
                tableColumn.ListDalItemControls.AsParallel().ForAll(obj => obj.OrientationWidth = isPortrait ? tableColumn.PortraitWidth : tableColumn.LandscapeWidth);
            }

            // The layout is stored on the page model as a side effect, as well as returning the
            // width.
            listPageModel.ListTableLayoutViewRowLayout = result;

            // The return value is the total width for the current orientation, used as the row
            // width.
            return !isPortrait ? result.MaxLandscapeWidth : result.MaxPortraitWidth;
        }
    }
}
