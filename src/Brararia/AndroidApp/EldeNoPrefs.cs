/*
 * Stores the app's crash-report contact details, send choices, zoom factor and keyboard heights in
 * one private Android SharedPreferences file, reached through a single shared instance. Each write
 * opens an editor and commits it right away. The contact fields are read from the preferences on
 * every access. Zoom and keyboard heights are cached in fields where 0 means not yet loaded. The
 * send mode is stored as an int and mapped back to the enum on read.
 */
using Android.Content;
using EldeNo.Tools;

namespace Brararia.AndroidApp
{
    public class EldeNoPrefs
    {
        /// <summary>
        /// The private "EldeNoPrefs" preferences file that every getter and setter here reads and
        /// writes.
        /// </summary>
        private readonly ISharedPreferences _sharedPrefs;

        private static EldeNoPrefs _singleton;

        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards, so
        /// contexts passed on later calls are ignored. Only the application context is used, so an
        /// activity passed in is not kept.
        /// </summary>
        public static EldeNoPrefs GetInstance(Context context)
        {
            return _singleton ?? (_singleton = new EldeNoPrefs(context));
        }

        private EldeNoPrefs(Context context)
        {
            _sharedPrefs = context.ApplicationContext.GetSharedPreferences("EldeNoPrefs", FileCreationMode.Private);
        }

        /// <summary>
        /// Overwrites all seven contact and sending values in one commit. A caller that changes
        /// only one value must pass the current stored values for the rest, as the crash report
        /// helper does.
        /// </summary>
        public void SetContactInfo(string company, string email, string name, string phone, SendMode sendMode, bool autoSend, bool permanentFileLog)
        {
            var editor = _sharedPrefs.Edit();
            editor.PutString("company", company);
            editor.PutString("email", email);
            editor.PutString("name", name);
            editor.PutString("phone", phone);
            // The stored numbers come from this switch, not from the enum's own values: Never=1,
            // Once=2, Always=3, and NotSet stays 0, which ContactInfoSendMode reads back as
            // NotSet. Reordering the enum does not change stored data.
            int sendModeInt = 0;
            switch (sendMode)
            {
                case SendMode.Never:
                    sendModeInt = 1;
                    break;
                case SendMode.Once:
                    sendModeInt = 2;
                    break;
                case SendMode.Always:
                    sendModeInt = 3;
                    break;
            }

            editor.PutInt("sendmode", sendModeInt);
            editor.PutBoolean("autosend", autoSend);
            editor.PutBoolean("permanentFileLog", permanentFileLog);
            // Also switches file logging in the running process, not just the stored flag; the
            // ActivatePermanentFileLog setter stores the flag without doing this.
            FileDebugLogger.ActivateFileLogging = permanentFileLog;
            editor.Commit();
        }

        /// <summary>
        /// Cached values where 0 means not yet read, so each getter goes back to the preferences
        /// while its cache is still 0.
        /// </summary>
        private int _appZoomFactor;
        private int _virtualKeyboardPortrait;
        private int _virtualKeyboardLandscape;

        /// <summary>
        /// Zoom factor in % for the app
        /// </summary>
        public int AppZoomFactor
        {
            get
            {
                // Example: with nothing stored, ReadWriteAppZoomFactor returns 100 and that is
                // cached. After setting 0, both the cache and the stored value are 0, so the next
                // read again yields 100.
                if (_appZoomFactor == 0)
                {
                    _appZoomFactor = ReadWriteAppZoomFactor;
                }
                return _appZoomFactor;
            }
            set
            {
                // Compares against the cache and writes the preferences only on a change. If the
                // getter was never called the cache is still 0, so setting 0 then writes nothing.
                if (_appZoomFactor != value)
                    _appZoomFactor = ReadWriteAppZoomFactor = value;
            }
        }

        private int ReadWriteAppZoomFactor
        {
            get
            {
                int appZoomFactor = _sharedPrefs.GetInt("appzoomfactor", 0);
                // A missing or stored 0 zoom is reported as 100 percent.
                if (appZoomFactor == 0)
                {
                    return 100;
                } 
                return appZoomFactor;
            }
            set
            {
                ISharedPreferencesEditor editor = _sharedPrefs.Edit();
                editor.PutInt("appzoomfactor", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// Height in pixels of the virtual keyboard (only PORTRAIT)
        /// </summary>
        public int VirtualKeyboardPortrait
        {
            get
            {
                // The stored default is 0 for a height that was never measured. While the height
                // is unknown, every read queries the preferences again.
                if (_virtualKeyboardPortrait == 0)
                {
                    _virtualKeyboardPortrait = ReadWriteVirtualKeyboardPortraitMeasurements;
                }
                return _virtualKeyboardPortrait;
            }
            set
            {
                if (_virtualKeyboardPortrait != value)
                    _virtualKeyboardPortrait = ReadWriteVirtualKeyboardPortraitMeasurements = value;
            }
        }

        private int ReadWriteVirtualKeyboardPortraitMeasurements
        {
            get
            {
                int valInPx = _sharedPrefs.GetInt("virtualkeyboardportrait", 0);
                return valInPx;
            }
            set
            {
                ISharedPreferencesEditor editor = _sharedPrefs.Edit();
                editor.PutInt("virtualkeyboardportrait", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// Height in pixels of the virtual keyboard (only LANDSCAPE)
        /// </summary>
        public int VirtualKeyboardLandscape
        {
            get
            {
                // Same caching as the portrait height, under its own preference key.
                if (_virtualKeyboardLandscape == 0)
                {
                    _virtualKeyboardLandscape = ReadWriteVirtualKeyboardLandscapeMeasurements;
                }
                return _virtualKeyboardLandscape;
            }
            set
            {
                if (_virtualKeyboardLandscape != value)
                    _virtualKeyboardLandscape = ReadWriteVirtualKeyboardLandscapeMeasurements = value;
            }
        }

        private int ReadWriteVirtualKeyboardLandscapeMeasurements
        {
            get
            {
                int valInPx = _sharedPrefs.GetInt("virtualkeyboardlandscape", 0);
                return valInPx;
            }
            set
            {
                ISharedPreferencesEditor editor = _sharedPrefs.Edit();
                editor.PutInt("virtualkeyboardlandscape", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// The contact getters return "" when nothing was saved and read the preferences on every
        /// call.
        /// </summary>
        public string Company
        {
            get
            {
                return _sharedPrefs.GetString("company", "");
            }
        }
        public string Email
        {
            get
            {
                return _sharedPrefs.GetString("email", "");
            }
        }
        public string Name
        {
            get
            {
                return _sharedPrefs.GetString("name", "");
            }
        }
        public string Phone
        {
            get
            {
                return _sharedPrefs.GetString("phone", "");
            }
        }
        public bool AutoSend
        {
            get
            {
                // Stays false until SetContactInfo stores true.
                return _sharedPrefs.GetBoolean("autosend", false);
            }
        }
        public bool ActivatePermanentFileLog
        {
            get
            {
                return _sharedPrefs.GetBoolean("permanentFileLog", false);
            }
            set
            {
                ISharedPreferencesEditor editor = _sharedPrefs.Edit();
                editor.PutBoolean("permanentFileLog", value);
                editor.Commit();
            }
        }

        public SendMode ContactInfoSendMode
        {
            get
            {
                // Any number other than 1 to 3, including the default 0, maps to NotSet.
                int sendModeInt = _sharedPrefs.GetInt("sendmode", 0);
                switch (sendModeInt)
                {
                    case 1:
                        return SendMode.Never;
                    case 2:
                        return SendMode.Once;
                    case 3:
                        return SendMode.Always;
                    default:
                        return SendMode.NotSet;
                }

            }
        }

        /// <summary>
        /// Only the names matter for storage; the switch in SetContactInfo fixes the stored
        /// numbers.
        /// </summary>
        public enum SendMode
        {
            NotSet,
            Always,
            Never,
            Once
        }
    }
}
