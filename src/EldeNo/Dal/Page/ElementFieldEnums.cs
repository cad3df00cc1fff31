/*
 * Groups the enums used by page items: item kind, field layout, alignments, list edit mode and
 * wildcard search.
 */
using System;
using EldeNo.Tools;
using Brararia.AppTranslation;

namespace EldeNo.Dal.Page
{
	public class ElementFieldEnums
	{
		public enum ItemType
		{
			Field = 0,
			Button = 1,
			VirtualField = 2,
			Group = 3,
			WebView = 4
		}

		public enum FieldLayout
		{
			TextField = 0,
			TextArea = 1,
			Decimal = 2,
			DropDown = 3,
			LinkedDropDown = 4,
			Checkbox = 5,
			Picture = 6,
			Date = 7,
			Time = 8,
			DateTime = 9,
			Integer = 10,
			Phone = 11,
			EMail = 12,
			Barcode = 13,
			Url = 14,
			ColorPicker = 15,
			TransitionButton = 16,
			HyperLinkButton = 17,
			AssistEdit = 18,
			Lookup = 19,
		}

		public enum HorizontalContentAlignment
		{
			Left = 0,
			Center = 1,
			Right = 2,
		}

		public enum VerticalContentAlignment
		{
			/// <summary>
			/// Undefined is 0, the enum default, so an unset vertical alignment reads as Undefined
			/// rather than Top.
			/// </summary>
			Undefined = 0,
			Top = 1,
			Center = 2,
			Bottom = 3,
		}

		public enum ListPageEditMode
		{
			Deactivated = -1,
			View = 0,
			Edit = 1,
		}

		/// <summary>
		/// Values 0-3 are case-insensitive and 4-7 are the case-sensitive forms in the same
		/// wildcard order, so subtracting 4 gives the insensitive counterpart.
		/// </summary>
		public enum WildcardSearch
		{
			CaseInsensitiveBothWildcards = 0,
			CaseInsensitiveRightWildcard = 1,
			CaseInsensitiveLeftWildcard = 2,
			CaseInsensitiveNoWildcard = 3,
			CaseSensitiveBothWildcards = 4,
			CaseSensitiveRightWildcard = 5,
			CaseSensitiveLeftWildcard = 6,
			CaseSensitiveNoWildcard = 7
		}

	}
}
