#pragma warning disable 1591

namespace com.anveonav.anveomobile {
	
	
	public partial class Resource {
		
		public partial class Color {
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}

	}
}
