/*
 * Page item of type WebView that adds a width option and its own action code.
 */
namespace EldeNo.Dal.Page
{
	public class DalWebView : DalItem
	{
		public enum WebViewWidthOptions
		{
			Field = 0,
			CaptionAndField = 1
		}

		public DalWebView(DalLine dalLine) : base(dalLine, ElementFieldEnums.ItemType.WebView)
		{
			
		}

		public WebViewWidthOptions WidthOptions { get; set; }
		public string ActionCode { get; set; }
	}
}
