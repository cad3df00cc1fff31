// Stand-in for AndroidX.Core as the app calls it: file provider URIs, permission requests, elevation, the nested
// scroll view.
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>A content URI whose path is the file's absolute path, so the device program can write to it (camera pictures).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse(new UriBuilder("content", authority, -1, file.AbsolutePath).Uri.AbsoluteUri);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>The stand-in device grants every permission (Context.CheckSelfPermission): there is nothing to ask.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        /// <summary>Elevation only draws a shadow: nothing to keep without rendering.</summary>
        public static void SetElevation(Android.Views.View view, float elevation) { }
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
    }
}

namespace AndroidX.Lifecycle
{
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}
