#pragma warning disable 1591

namespace com.anveonav.anveomobile {
	
	
	/// <summary>
	/// Class containing all references to resources in Resources class.
	/// </summary>
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
