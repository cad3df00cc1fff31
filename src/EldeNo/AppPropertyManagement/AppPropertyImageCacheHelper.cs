/*
 * Keeps local copies of the login and main menu background images that app properties point to,
 * stored per database in a cache folder next to a JSON config recording each image slot's URL,
 * serial and stored file name. ProcessAppProperties reads the four property values, makes sure the
 * folders exist, loads the config once and runs CheckProperties for the login slot and then the
 * main menu slot. CheckProperties downloads through AsyncContentLoader when the URL or serial
 * differs from the config entry, writes the bytes and passes the entry to UpdateConfig.
 * UpdateConfig reloads, changes and rewrites the config under a shared lock. TryToGetPath lets
 * other code look up the stored file for a slot.
 */
using System;
using LannoVex.BL;
using LannoVex.FileManager;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Queueing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace EldeNo.AppPropertyManagement
{
    public class AppPropertyImageCacheHelper
    {
        /// <summary>
        /// Folder name under TaskDocumentCache/&lt;dbName&gt;; ConfigPath, FilePath and the
        /// directory creation in ProcessAppProperties all build paths with it and must agree.
        /// </summary>
        private const string PropertyFolder = "PropertyCache";
        /// <summary>
        /// One static lock guards every read and rewrite of the config file, whatever the database
        /// name.
        /// </summary>
        private static readonly object NumberConfigFileLock = new object();

        private enum UpdateConfigType { Add, Update, Delete }
        
        /// <summary>
        /// config.json sits in the same Images folder as the cached image files, so this path and
        /// FilePath differ only in the last segment.
        /// </summary>
        private static string ConfigPath(string dbName)
        {
            return Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName , PropertyFolder, "Images", "config.json");
        }

        private static string FilePath(string dbName, string fileName)
        {
            return Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName, PropertyFolder, "Images", fileName);
        }

        /// <summary>
        /// Check if the app properties login and main menu image are up to date
        /// </summary>
        public static async Task ProcessAppProperties()
        {
            try
            {
                DebugUtil.Log("[AppPropertyImageCacheHelper]: ProcessAppProperties, start");
                // login image
                var loginBgImageUrl = AppPropertyManager.Instance.GetPagePropertyValue(
                    AppPropertyManager.PropertyName.Login_Background_Image_URL);
                var loginBgImageSerial = AppPropertyManager.Instance.GetPagePropertyValue(
                    AppPropertyManager.PropertyName.Login_Background_Image_Serial);

                // main menu image
                var mainMenuBgImageUrl = AppPropertyManager.Instance.GetPagePropertyValue(
                    AppPropertyManager.PropertyName.MainMenu_Background_Image_URL);
                var mainMenuBgImageSerial = AppPropertyManager.Instance.GetPagePropertyValue(
                    AppPropertyManager.PropertyName.MainMenu_Background_Image_Serial);


                // ====================
                // images cache
                // ====================
                var dbName = Session.GetInstance().dbName;
                // The folders must exist before CheckProperties and UpdateConfig write into them,
                // because File.WriteAllBytes and File.WriteAllText do not create directories.
                FileManagement.CheckBaseDocumentTaskDocumentCacheDbFolderExist(dbName);

                FileManagement.CreateSubDirectoryIfNotExist(Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName), PropertyFolder);
                FileManagement.CreateSubDirectoryIfNotExist(Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName, PropertyFolder), "Images");

                // Loaded once and shared by both checks; UpdateConfig reloads the file itself, and
                // each check only looks up its own slot, so the first check's write does not
                // change what the second one finds here.
                var imageCacheProperties = LoadConfig(dbName);


                // Awaited in turn, so the main menu download starts only after the login check has
                // finished.
                await CheckProperties(ImageCacheProperty.FileIssue.Login, imageCacheProperties, dbName, loginBgImageUrl, loginBgImageSerial);
               
                await CheckProperties(ImageCacheProperty.FileIssue.MainMenu, imageCacheProperties, dbName, mainMenuBgImageUrl, mainMenuBgImageSerial);


                DebugUtil.Log("[AppPropertyImageCacheHelper]: ProcessAppProperties, end");
            }
            catch (Exception ex)
            {
                // Any failure, including a config that cannot be deserialized, is only logged and
                // the images stay as they were.
                DebugUtil.LogError("AppPropertyImageCacheHelper->ProcessAppProperties, exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Aync file loader from download url
        /// </summary>
        private async static Task CheckProperties(ImageCacheProperty.FileIssue issue, ImageCacheProperties imageCacheProperties,
            string dbName, string urlProperty, string serialProperty)
        {
            // At most one entry per slot is expected, since Update and Delete in UpdateConfig
            // remove only the first entry with the same Issue.
            var imageCacheProperty =
                imageCacheProperties.ImageCacheProperty.FirstOrDefault(x => x.Issue == issue);
            if (imageCacheProperty != null)
            {
                //property is empty, cache file should be deleted
                if (string.IsNullOrEmpty(urlProperty))
                {
                    // An empty URL for a cached slot removes both the image file and its config
                    // entry.
                    UpdateConfig(UpdateConfigType.Delete, dbName, imageCacheProperty);
                    return;
                }
                //serial is empty, keep the cache file as it is
                if (string.IsNullOrEmpty(serialProperty))
                    return;

                //property is not empty, update cache file
                if (imageCacheProperty.Url != urlProperty ||
                    imageCacheProperty.Serial != serialProperty)
                {

                    try
                    {
                        //asynch fetch, then the cache will be updated by the corrispondent singleton or widget
                        var data = await AsyncContentLoader(urlProperty);
                        // A null result means AsyncContentLoader failed and already logged it, so
                        // the cached file and config stay unchanged.
                        if (data != null)
                        {
                            imageCacheProperty.Url = urlProperty;
                            imageCacheProperty.Serial = serialProperty;

                            // The new bytes overwrite the existing file name, so the path returned
                            // by TryToGetPath stays the same across updates.
                            File.WriteAllBytes(FilePath(dbName, imageCacheProperty.TempFileName), data);
                            UpdateConfig(UpdateConfigType.Update, dbName, imageCacheProperty);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugUtil.LogError("[AppPropertyImageCacheHelper]: CheckProperties, exception:" + e.Message +", stack:" + e.StackTrace);
                    }
                }

            }
            else
            {
                //property is not empty, download the image file
                if (!string.IsNullOrEmpty(urlProperty) && !string.IsNullOrEmpty(serialProperty))
                {
                    // Only reached when the slot has no entry and both URL and serial are set;
                    // with a URL but no serial, nothing is cached.
                    try
                    {
                        //asynch fetch, then the cache will be updated by the corrispondent singleton or widget
                        var data = await AsyncContentLoader(urlProperty);
                        if (data != null)
                        {
                            // The file name is 32 hex digits plus ".jpg", whatever format the
                            // downloaded bytes are in.
                            var newImageCacheProperty = new ImageCacheProperty()
                            {
                                Issue = issue,
                                Serial = serialProperty,
                                Url = urlProperty,
                                TempFileName = Guid.NewGuid().ToString("N") + ".jpg",
                            };

                            File.WriteAllBytes(FilePath(dbName, newImageCacheProperty.TempFileName), data);
                            UpdateConfig(UpdateConfigType.Add, dbName, newImageCacheProperty);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugUtil.LogError("AppPropertyImageCacheHelper->CheckProperties, exception:" + e.Message +", stack:" + e.StackTrace);
                    }
                }

            }
        }

        #region config handler file
        /// <summary>
        /// Returns an empty collection when no config file exists yet; a deserialization error is
        /// thrown to the caller. UpdateConfig calls this while already holding the same lock, which
        /// works because C# lock is re-entrant for the same thread.
        /// </summary>
        private static ImageCacheProperties LoadConfig(string dbName)
        {
            lock (NumberConfigFileLock)
            {
                var configPath = ConfigPath(dbName);
                if (File.Exists(configPath))
                    return JsonConvert.DeserializeObject<ImageCacheProperties>(File.ReadAllText(configPath));

                return new ImageCacheProperties();
            }
        }

        /// <summary>
        /// Rereads the config from disk inside the lock, applies one change keyed by Issue, and
        /// rewrites the whole file, so concurrent callers cannot overwrite each other's changes.
        /// </summary>
        private static void UpdateConfig(UpdateConfigType updateConfigType, string dbName, ImageCacheProperty imageCacheProperty)
        {
            try
            {
                lock (NumberConfigFileLock)
                {
                    var imageCacheProperties = LoadConfig(dbName);
                    switch (updateConfigType)
                    {
                        case UpdateConfigType.Add:
                            imageCacheProperties.ImageCacheProperty.Add(imageCacheProperty);
                            break;

                        case UpdateConfigType.Delete:
                            // The image file is deleted before the entry is removed; if no entry
                            // matches, Remove(null) just returns false.
                            var fileInDeleteConfig = FilePath(dbName, imageCacheProperty.TempFileName);
                            if (File.Exists(fileInDeleteConfig))
                                File.Delete(fileInDeleteConfig);

                            imageCacheProperties.ImageCacheProperty.Remove(imageCacheProperties.ImageCacheProperty.FirstOrDefault(x => x.Issue == imageCacheProperty.Issue));
                            break;

                        case UpdateConfigType.Update:
                            // Replaces by removing the old entry for the slot and appending the
                            // passed object, so the entry may move to the end of the list.
                            imageCacheProperties.ImageCacheProperty.Remove(imageCacheProperties.ImageCacheProperty.FirstOrDefault(x => x.Issue == imageCacheProperty.Issue));
                            imageCacheProperties.ImageCacheProperty.Add(imageCacheProperty);
                            break;

                    }
                    File.WriteAllText(ConfigPath(dbName), JsonConvert.SerializeObject(imageCacheProperties));

                    // Any main menu change, whether add, update or delete, queues a background
                    // refresh for the active page; login changes queue nothing.
                    if (imageCacheProperty.Issue == ImageCacheProperty.FileIssue.MainMenu)
                    {
                        AppModel.Singleton.Queue.AddQueueCommands(
                            new QueueCommand[] {
                                QueueCommand.BuildUpdateMainMenuBackgroundImageCommand(
                                    AppModel.Singleton.PageModels.ActivePageId)
                            });
                    }
                }

            }
            catch (Exception ex)
            {
                DebugUtil.LogError("AppPropertyImageCacheHelper->UpdateConfig, exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }
        }
        #endregion

        #region download share public utilities

        /// <summary>
        /// Creates and disposes an HttpClient for each call. The Uri is built inside the try, so a
        /// malformed URL, like a network or HTTP error, ends in a logged null.
        /// </summary>
        private static async Task<byte[]> AsyncContentLoader(string url)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var bytes = await client.GetByteArrayAsync(new Uri(url));
                    return bytes;

                }
                catch (Exception e)
                {
                    DebugUtil.LogError("AppPropertyImageCacheHelper->AsyncContentLoader, url:" + url + " exception:"
                        + e.Message + ", stack:" + e.StackTrace);
                    return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the full path for the slot's stored file, or "" when the slot has no entry or
        /// the config cannot be read; it does not check that the file exists.
        /// </summary>
        internal static string TryToGetPath(string dbName, ImageCacheProperty.FileIssue fileIssue)
        {
            try
            {
                var imageCacheProperty = LoadConfig(dbName).ImageCacheProperty.FirstOrDefault(x => x.Issue == fileIssue);
                return imageCacheProperty != null ? FilePath(dbName, imageCacheProperty.TempFileName) : "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    class ImageCacheProperties
    {
        /// <summary>
        /// collection of all files
        /// </summary>
        public System.Collections.Generic.List<ImageCacheProperty> ImageCacheProperty { get; set; }

        public ImageCacheProperties()
        {
            ImageCacheProperty = new System.Collections.Generic.List<ImageCacheProperty>();
        }
    }

    class ImageCacheProperty
    {
        /// <summary>
        /// file name in the cache folder
        /// </summary>
        public string TempFileName { get; set; }

        /// <summary>
        /// serial from app properties
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// file download link
        /// </summary>
        public string Url { get; set; }

        public enum FileIssue { Login, MainMenu }

        public FileIssue Issue { get; set; }
    }
}
