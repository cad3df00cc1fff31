/*
 * Small EditText helpers. One moves the cursor to the end of the text; the others set IME options
 * that keep the soft keyboard from switching to a full-screen extracted editor.
 */
using Android.Widget;
using Android.Views.InputMethods;
using EldeNo;
using System;

namespace Brararia.AndroidApp.Extensions
{
    public static class EditTextExtension
    {
        public static void SetFocusToTheEndOfText(this EditText editText)
        {
            try
            {
                // Empty or null text leaves the cursor where it is; any exception is logged, not
                // thrown.
                if (string.IsNullOrEmpty(editText.Text))
                    return;

                editText.SetSelection(editText.Text.Length);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("AddAccountStageViewHolder->SetFocusToTheEndOfText, exception:" + ex.Message);
            }
        }

        public static EditText ExtendImeOptionsWithNoExtractUiAndNoFullscreen(this EditText editText)
        {
            const ImeAction noFullscreenOrExtractUi = (ImeAction)(ImeFlags.NoFullscreen | ImeFlags.NoExtractUi);

            // This replaces all previous ImeOptions and leaves the action part at 0, unspecified.
            // The flags lie outside the action bits, so the overload below can OR an action in
            // without a clash.
            editText.ImeOptions = noFullscreenOrExtractUi;

            return editText;
        }

        public static EditText ExtendImeOptionsWithNoExtractUiAndNoFullscreen(this EditText editText, ImeAction action)
        {
            const ImeAction noFullscreenOrExtractUi = (ImeAction)(ImeFlags.NoFullscreen | ImeFlags.NoExtractUi);

            editText.ImeOptions = noFullscreenOrExtractUi | action;

            return editText;
        }
    }
}
