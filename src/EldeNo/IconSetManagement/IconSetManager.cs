using System;
using Brararia.AppTranslation;

namespace EldeNo.IconSetManagement
{
	/// <summary>
	/// A process-wide singleton. The private constructor prevents other instances.
	/// </summary>
	public class IconSetManager
	{
		/// <summary>
		/// Stays at the enum default IconSet_V11 until CheckForActivatedIconSet finds the V10
		/// constant.
		/// </summary>
		public IconSet ActiveIconSet { get; private set; }
        public static IconSetManager Instance { get; } = new IconSetManager();

        IconSetManager()
        {

        }


        public void CheckForActivatedIconSet()
        {
            // The comparison ignores case, so "v10" also matches. A null constant compares as not
            // equal. Once V10 is set, this method never switches it back.
            if (DataBaseTextConstant.GetIconSetTextConstant()?.ToUpper() == "V10")
            {
                ActiveIconSet = IconSet.IconSet_V10;
            }
        }



        public enum IconSet
        {
            /// <summary>
            /// New IconSet with Frame icons line50%, line70% , line100% and default menu open
            /// </summary>
            IconSet_V11,

            /// <summary>
            /// Old IconSet with Frame icons line50%, line70% , line100% and default menu open simulation
            /// </summary>
            IconSet_V10
        }
	}
}
