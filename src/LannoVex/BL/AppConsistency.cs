using System;
using LannoVex.UI;

namespace LannoVex.BL
{
    public static class AppConsistency
    {
        /// <summary>
        /// True when table "ACF Menu" exists and has rows (the app definition has arrived).
        /// With throwException false an error is logged and gives false.
        /// </summary>
        public static bool CheckAcfMenuTableExistsAndHasEntries(bool throwException)
        {
            try
            {
                if (!UITable.CheckTableExists("ACF Menu"))
                    return false;

                using (var menu = new UITable("ACF Menu"))
                    return !menu.ISEMPTY();
            }
            catch (Exception ex)
            {
                Debugger.WriteLine("AppConsistency->CheckAcfMenuTableExistsAndHasEntries, exception:" + ex.Message);
                if (throwException)
                    throw;
            }

            return false;
        }
    }
}
