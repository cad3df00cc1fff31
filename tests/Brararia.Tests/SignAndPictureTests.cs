using System.Linq;
using SkiaSharp;
using static Brararia.Tests.DeviceProgram;

namespace Brararia.Tests
{
    /// <summary>
    /// The signature pad and the picture editor as a user meets them: the device program (its own process) against the
    /// server stand-in's sample app; the customer card's page menu runs the scripts (SIGN_CUST, EDIT_PICTURE).
    /// </summary>
    public class SignAndPictureScreenTests
    {
        static readonly string[] ToJanesCardMenu = ToJanesCard.Append("menu Menu").ToArray();

        /// <summary>The picture the server holds for a customer, decoded.</summary>
        static (byte[] bytes, SKBitmap bitmap) Picture(Brararia.Stubs.Server.StandInServer server, string no)
        {
            var bytes = Convert.FromBase64String((string)server.Rows("Customer").First(r => (string)r["No."] == no)["Picture"]);
            return (bytes, SKBitmap.Decode(bytes));
        }

        [Fact]
        public void DrawnSignatureReachesTheScriptAsPng()
        {
            var server = Server();
            try
            {
                // the script stores what PAGE("SIGN", ...) returns in Jane's picture; a sync takes it to the server
                var shown = OnMainMenu(server, ToJanesCardMenu.Concat(new[] { "tap Sign", "wait SignpadView", "draw SignpadView 100,100 300,250 500,80 700,200 700,200",
                    "menu \"OK Desktop Window\"", "wait \"Signature stored\"", "tap OK", "menu Synchronize", "wait 4000" }).ToArray());
                var (bytes, png) = Picture(server, "C0002");
                Assert.True(bytes.Take(4).SequenceEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }), shown);
                Assert.True(png.Width >= 800 && png.Height == png.Width / 3, $"{png.Width}x{png.Height}");
                Assert.Contains(png.Pixels, p => p.Red < 64 && p.Alpha > 192);
                Assert.Equal(SKColors.White, png.GetPixel(png.Width - 1, png.Height - 1));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CancelledSignatureAnswersTheScriptWithFalse()
        {
            var server = Server();
            try
            {
                var shown = OnMainMenu(server, ToJanesCardMenu.Concat(new[] { "tap Sign", "wait SignpadView", "draw SignpadView 100,100 300,250 300,250",
                    "back", "wait Cancel", "tap Yes", "wait \"Signature cancelled\"" }).ToArray());
                Assert.Contains("-- dialog:  | Signature cancelled", Last(shown));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void EditedPictureIsSavedAsJpegWithoutTheUndoneStroke()
        {
            var server = Server();
            using (var white = new SKBitmap(320, 240))
            {
                white.Erase(SKColors.White);
                server.SetValue("Customer", "No.", "C0001", "Picture", Convert.ToBase64String(white.Encode(SKEncodedImageFormat.Png, 100).ToArray()));
            }
            try
            {
                // colour: the first of the grid (#22333b); a stroke near the top, undone; thickness 10; two strokes lower down
                var shown = OnMainMenu(server, "tap Customers", "wait \"Name Adatum Corporation\"", "tap \"Name Adatum Corporation\"", "wait Details", "menu Menu",
                    "tap \"Edit picture\"", "wait ScribbleView", "menu Color", "tap ImageButton", "draw ScribbleView 100,60 900,60 900,60", "menu Undo",
                    "menu Thickness", "slide SeekBar 10", "back", "draw ScribbleView 100,500 900,500 900,500", "draw ScribbleView 100,700 900,700 900,700", "menu Save", "wait Details", "menu Synchronize", "wait 4000");
                var (bytes, jpeg) = Picture(server, "C0001");
                Assert.True(bytes[0] == 0xFF && bytes[1] == 0xD8 && jpeg.Width == 320 && jpeg.Height == 240, shown);
                // rows with stroke colour: two bands as thick as each other (24 px: thickness 10 × 3 × 0.8) in the lower part,
                // nothing of the undone stroke
                var rows = Enumerable.Range(0, jpeg.Height).Where(y => Enumerable.Range(0, jpeg.Width).Count(x => Near(jpeg.GetPixel(x, y), new SKColor(0x22, 0x33, 0x3b))) > 100).ToList();
                var bands = rows.Select((y, i) => y - i).GroupBy(x => x).Select(x => x.Count()).ToList();
                Assert.True(bands.Count == 2 && bands.All(x => x >= 18) && Math.Abs(bands[0] - bands[1]) <= 1 && rows.First() > jpeg.Height / 3, string.Join(",", rows));
            }
            finally
            {
                server.Stop();
            }
        }

        static bool Near(SKColor a, SKColor b) => Math.Abs(a.Red - b.Red) + Math.Abs(a.Green - b.Green) + Math.Abs(a.Blue - b.Blue) < 40;
    }
}
