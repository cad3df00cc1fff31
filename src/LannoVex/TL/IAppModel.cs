/*
 * Page and app operations behind one interface, mostly with untyped object parameters that default
 * to null. A caller passes only the arguments it has, and the rest arrive as null. It covers
 * opening, closing, reloading and locking pages, record navigation, edit mode, device and app
 * info, synchronisation, web view data, email, themes and sound.
 */
namespace LannoVex.TL
{
    public interface IAppModel
    {
        /// <summary>
        /// Returns bool and takes up to nine optional arguments, all typed object.
        /// </summary>
        bool PageOpen(
            object val0 = null,
            object val1 = null,
            object val2 = null,
            object val3 = null,
            object val4 = null,
            object val5 = null,
            object val6 = null,
            object val7 = null,
            object val8 = null);

        void PageClose(object val0 = null);

        void SetSfaValues(
            object val0 = null,
            object val1 = null,
            object val2 = null,
            object val3 = null,
            object val4 = null,
            object val5 = null,
            object val6 = null,
            object val7 = null,
            object val8 = null);

        void PageGotoRec(object val0 = null, object val1 = null);

        void PageEditMode(object val0 = null);

        bool LockPageStatus();

        void LockPage();

        void UnlockPage();

        /// <summary>
        /// Returns object and takes at most one optional argument.
        /// </summary>
        object GetDeviceInfo(object val0 = null);

        void PageReload();

        bool IsCardPage();

        bool IsListPage();

        string PageCode();

        void SynchronisationProcess(object val0 = null, object val1 = null);

        object ApplicationGetInfo(object val0 = null);

        bool GenerateAndSetWebViewData(
            object val0 = null,
            object val1 = null,
            object val2 = null,
            object val3 = null,
            object val4 = null,
            object val5 = null,
            object val6 = null,
            object val7 = null,
            object val8 = null);

        /// <summary>
        /// Unlike most members, its parameters are typed; the outcome goes to setResultDelegate
        /// instead of a return value, and attachments may be omitted.
        /// </summary>
        void SendEmail(
            string recipient,
            string cc,
            string bcc,
            string subject,
            string body,
            System.Action<object> setResultDelegate,
            string[] attachments = null);

        void GoHome();

        /// <summary>
        /// Sets the selected theme as global theme for the app.
        /// </summary>
        /// <param name="val">Name of the theme</param>
        void SetTheme(object val);

        void RefreshThemes();

        /// <summary>
        /// Plays a sound from the internal sound library
        /// </summary>
        /// <param name="soundName">Identifier sound </param>
        /// <param name="waitForFinishedPlaying">May be used to wait until sound finished playing (blocking)</param>
        void Play(string soundName, bool waitForFinishedPlaying);
    }
}
