#pragma warning disable 1591

namespace com.anveonav.anveomobile {
	
	
	public partial class Resource {
		
		public partial class Animation {
			
			// aapt resource value: 0x7f010000
			public const int SlideDownOut = 2130771968;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public const int LockButtonBackground = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int baseline_line_weight_white_18 = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int baseline_palette_white_18 = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int baseline_save_white_18 = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int baseline_undo_white_18 = 2131230724;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f0b0000
			public const int ButtonBack = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int ButtonUpload = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int TextViewState = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int btnCancle = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int btnReset = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int btnSave = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int editTextViewBlue = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int editTextViewGreen = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int editTextViewRed = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public const int finalColorPreview = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int seekBarBlue = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int seekBarGreen = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int seekBarRed = 2131427340;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0e0000
			public const int TickBoxDesignerCustomColorPicker = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int Upload = 2131623937;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f130000
			public const int AppTheme_NoActionBar = 2131951616;
			
			// aapt resource value: 0x7f130001
			public const int ThemeOverlay_AppCompat_Dark = 2131951617;
		}
	}
}
#pragma warning restore 1591
