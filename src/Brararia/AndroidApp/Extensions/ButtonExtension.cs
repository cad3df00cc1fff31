/*
 * Turns off all-caps rendering on a button, so its text keeps the case it was given.
 */
using Android.Widget;

namespace Brararia.AndroidApp.Extensions
{
    public static class ButtonExtension
    {
        public static void DeactivateTextWithAllCapitalLetters(this Button button)
        {
            button.SetAllCaps(false);
        }
    }
}
