/*
 * Turns off all-caps text on the positive, neutral and negative buttons of either the platform or
 * the AndroidX alert dialog. The null-conditional calls skip a null dialog and any button the
 * dialog does not return, such as one that was never set or a dialog not yet shown.
 */
using Android.App;
using Android.Content;

namespace Brararia.AndroidApp.Extensions
{
    public static class AlertDialogExtension
    {
        public static void DeactivateAllButtonCapitalLetters(this Android.App.AlertDialog dialog)
        {
            dialog?.GetButton((int)DialogButtonType.Positive)?.DeactivateTextWithAllCapitalLetters();
            dialog?.GetButton((int)DialogButtonType.Neutral)?.DeactivateTextWithAllCapitalLetters();
            dialog?.GetButton((int)DialogButtonType.Negative)?.DeactivateTextWithAllCapitalLetters();
        }

        public static void DeactivateAllButtonCapitalLetters(this AndroidX.AppCompat.App.AlertDialog dialog)
        {
            dialog?.GetButton((int)DialogButtonType.Positive)?.DeactivateTextWithAllCapitalLetters();
            dialog?.GetButton((int)DialogButtonType.Neutral)?.DeactivateTextWithAllCapitalLetters();
            dialog?.GetButton((int)DialogButtonType.Negative)?.DeactivateTextWithAllCapitalLetters();
        }
    }
}
