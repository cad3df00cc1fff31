#pragma warning disable 1591

namespace com.anveonav.anveomobile
{
	partial class Resource
	{
		public partial class Xml
		{
			// aapt resource value: 0x7f140000
			public const int file_paths = 2132017152;

			// aapt resource value: 0x7f140001
			public const int image_share_filepaths = 2132017153;

			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
	}
}
#pragma warning restore 1591
