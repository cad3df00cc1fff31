using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using EldeNo;
using EldeNo.ImportedCode;
using LannoVex.FileManager;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Icons the app definition names but the built-in icon set lacks: PNG files of that name
    /// (e.g. "my_icon.png") among the documents the server sent for this database.
    /// </summary>
    public class CustomIconManager
    {
        public static CustomIconManager Instance { get; } = new CustomIconManager();

        Dictionary<string, string> _iconFiles = new Dictionary<string, string>();

        CustomIconManager()
        {
        }

        /// <summary>
        /// Indexes the PNG files of the database's document folder by normalised icon name.
        /// </summary>
        public void LoadIcons()
        {
            var iconFiles = new Dictionary<string, string>();
            try
            {
                var folder = FileManagement.BuildPrivateFolderDocumentPath;
                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.GetFiles(folder, "*.png"))
                        iconFiles[BrarariaIcon.NormalizeIconName(System.IO.Path.GetFileNameWithoutExtension(file))] = file;
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"CustomIconManager->LoadIcons, exception:{e.Message}");
            }
            _iconFiles = iconFiles;
        }

        public bool GetIsCustomIcon(BrarariaIcon icon)
        {
            return icon.IconName == BrarariaIcon.custom_icon && icon.OriginalIconName != null && _iconFiles.ContainsKey(icon.OriginalIconName);
        }

        /// <summary>
        /// The icon's picture scaled to the icon size (null when it cannot be read).
        /// </summary>
        public Bitmap GetCustomIconBitmap(BrarariaIcon icon)
        {
            if (!_iconFiles.TryGetValue(icon.OriginalIconName, out var file))
                return null;

            try
            {
                var bytes = File.ReadAllBytes(file);
                var bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                return bitmap == null || icon.SizePx <= 0 ? bitmap : Bitmap.CreateScaledBitmap(bitmap, icon.SizePx, icon.SizePx, true);
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"CustomIconManager->GetCustomIconBitmap, icon:{icon.OriginalIconName}, exception:{e.Message}");
                return null;
            }
        }
    }
}
