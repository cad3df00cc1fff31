/*
 * A plain data holder that pairs a device orientation with whether the on-screen keyboard is
 * shown; it has no logic of its own.
 */
namespace Brararia.AndroidApp.Extensions
{
    public class VirtualKeyboardChange
    {
        public VirtualKeyboardChange.DeviceOrientation Orientation { get; set; }

        public bool KeyboardIsShown { get; set; }

        public enum DeviceOrientation
        {
            Unknown,
            Landscape,
            Portrait,
            Landscape34,
        }
    }
}
