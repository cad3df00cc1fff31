/*
 * Builds a local HTML page for a web view card and exposes its path. When the card subscribes, it
 * looks up the card's action code in the "ACF Action Code" table and reads its script bytes. It
 * writes each linked library script as a .js or .css file, then writes the script itself as an
 * HTML file in a per-database WebCache folder. HtmlFilePath is then set and change-notified. On
 * unsubscribe only that HTML file is deleted, and CheckSubDirectories runs before every write so
 * the folders exist.
 */
using System;
using System.IO;
using System.Linq;
using LannoVex;
using LannoVex.BL;
using LannoVex.FileManager;
using LannoVex.UI;
using EldeNo.Dal.Page;
using EldeNo.Model.BrarariaPage;

namespace EldeNo.Model.Card.CardItems
{
    public class CardWebViewModel : CardItemModel
    {
        /// <summary>
        /// Record that supplies ActionCode and WidthOptions; it is the same object handed to the
        /// base class.
        /// </summary>
        private readonly DalWebView _dalWebView;
        /// <summary>
        /// Shared by Origin and every path built below, so renaming it moves the cached files and
        /// the relative origin together.
        /// </summary>
        private const string WebCacheStorageFolder = "WebCache";
        private string WindowsHtmlSourcePath;

        public CardWebViewModel(BrarariaPageModel parentPage, DalWebView dalWebView)
            : base(parentPage, dalWebView)
        {
            this._dalWebView = dalWebView;
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Runs after the base subscription, so each subscribe regenerates the HTML file and
            // raises a HtmlFilePath change.
            LoadHtmlSource();
        }  

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // Removes only the page-specific HTML file; the .js and .css library files are named
            // by library code alone and stay on disk for other cards.
            DeleteHtmlSource();
        }
		
		/// <summary>
		/// Specifies whether Caption is on the Web View
		/// </summary>
		public bool WithCaption
        {
            get
			{ 
				// True only for the Field width option; any other value hides the caption.
				return _dalWebView.WidthOptions == DalWebView.WebViewWidthOptions.Field; 
			}
        }

        public string Origin()
        {
            // Relative form of the folder CreateHtmlFile writes into, without the DocumentPath
            // root; with dbName "Main" it yields TaskDocumentCache/Main/WebCache.
            return Path.Combine("TaskDocumentCache", Session.GetInstance().dbName, WebCacheStorageFolder);
        }

        /// <summary>
        /// Path to the Html with JavaScript and Css files created for display in Xamarin.Forms and Windows 10.
        /// Requires Origin to function.
        /// </summary>
        public string HtmlFilePath { get; private set; }

        /// <summary>
        /// Used for determining if the OnOpenUIManipulations are ready to be processed. Used for a custom control.
        /// </summary>
        public bool IsReadyToProcessOnOpenUIManipulation { get; set; }

        private void LoadHtmlSource()
        {
            var code = _dalWebView.ActionCode;
            // A card without an action code has no web content, so HtmlFilePath keeps its previous
            // value and no notification is raised.
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            if (string.IsNullOrEmpty(ParentPage.PageCode))
            {
                DebugUtil.LogError("CardWebViewModel->LoadHtmlSource, ParentPage PageCode is empty");
                return;
            }

            try
            {
                // Any failure from the table lookups or file writes lands in the catch below,
                // leaving HtmlFilePath unchanged.
                var filePath = LoadHtmlAndCreateLocalLibraries(code);
                HtmlFilePath = filePath;
                NotifyPropertyChanged("HtmlFilePath");
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("CardWebViewModel->LoadHtmlSource, exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }
        }

        private void DeleteHtmlSource()
        {
            // Nothing to delete when the load never produced a path.
            if (string.IsNullOrEmpty(HtmlFilePath)) return;
            try
            {
                File.Delete(HtmlFilePath);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("CardWebViewModel->DeleteHtmlSource, exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }
        }

        private string LoadHtmlAndCreateLocalLibraries(string code)
        {
            if (string.IsNullOrEmpty(code)) return string.Empty;

            // Query what files we have to create and out put into a temp HTML file
            using (var actionCodeTable = new UITable("ACF Action Code"))
            {
                // The card's own record must exist and hold a byte[] Script; either failure throws
                // and aborts the whole load.
                if (!actionCodeTable.GET(code))
                {
                    throw new Exception("could not find Script for Action Code:" + code);
                }

                var script = actionCodeTable.GETVALUE("Script") as byte[];
                if (script == null)
                {
                    throw new Exception("could not find Script for Action Code:" + code);
                }

                using (var scriptLibraryTable = new UITable("ACF Brararia Script Library"))
                {
                    // Filters library rows to Type 0 (BrarariaScript) linked to this action code.
                    scriptLibraryTable.SETRANGE("Type", (int)FileType.BrarariaScript);
                    scriptLibraryTable.SETRANGE("Code", code);

                    // If there are no script libraries, create just the HTML file for the code, that has its own custom JavaScript and CSS
                    if (!scriptLibraryTable.FINDFIRST())
                    {
                        // With no linked libraries, the script is expected to carry its own
                        // JavaScript and CSS.
                        return CreateHtmlFile(code, script);
                    }

                    // Writes every linked library before the HTML file, so the referenced files
                    // exist by the time the path is published.
                    do
                    {
                        var libraryCode = scriptLibraryTable.GETVALUE("Library Code").ToString();
                        // Rows with an empty library code are skipped rather than treated as
                        // errors.
                        if (!string.IsNullOrEmpty(libraryCode))
                        {
                            using (var libraryActionCodeTable = new UITable("ACF Action Code"))
                            {
                                if (!libraryActionCodeTable.GET(libraryCode))
                                {
                                    throw new Exception("could not find Script for Action Code:" + libraryCode);
                                }

                                var libraryScriptBytes = libraryActionCodeTable.GETVALUE("Script") as byte[];
                                // The stored integer is cast straight to FileType, so the enum
                                // order must match the stored values; only 3 (JavaScript) and 4
                                // (Stylesheet) produce a file.
                                var libraryScriptFileType = libraryActionCodeTable.GETVALUE_INT("Type");
                                // A library record without script bytes is skipped silently.
                                if (libraryScriptBytes != null)
                                {
                                    CreateLibraryFile(libraryCode, (FileType)libraryScriptFileType, libraryScriptBytes);
                                }
                            }
                        }
                    } while (scriptLibraryTable.NEXT() != 0);
                }

                return CreateHtmlFile(code, script);
            }
        }

        private string CreateHtmlFile(string fileName, byte[] source)
        {
            var dbName = Session.GetInstance().dbName;
            CheckSubDirectories(dbName);

            // JavaScript file needs to have code attached in case we have more than one JavaScript file to include with same name.
            var jsFileName = String.Format("{0}({1}_{2}).html",
                fileName, ParentPage.PageCode, ParentPage.PageId);

            var jsFilePath = Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName, WebCacheStorageFolder, jsFileName);
            // Overwrites any existing file with the same name.
            File.WriteAllBytes(jsFilePath, source);
            return jsFilePath;
        }

        private static void CreateLibraryFile(string fileName, FileType fileType, byte[] source)
        {
            var dbName = Session.GetInstance().dbName;
            CheckSubDirectories(dbName);

            string filePath;
            switch (fileType)
            {
                case FileType.JavaScript:
                    filePath = Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName, WebCacheStorageFolder, "js", fileName + ".js");
                    break;
                case FileType.Stylesheet:
                    filePath = Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName, WebCacheStorageFolder, "css", fileName + ".css");
                    break;
                // Other types are ignored, so no file is written and no error is raised.
                default:
                    return; 
            }

            // Only write files if they're new (don't exist) or have been updated (contents changed)
            if (!File.Exists(filePath) || !source.SequenceEqual(File.ReadAllBytes(filePath)))
            {
                File.WriteAllBytes(filePath, source);
            }
        }

        private static void CheckSubDirectories(string dbName)
        {
            // Creates the database folder first, then WebCache, then its js and css children,
            // because each call needs its parent to exist.
            FileManagement.CheckBaseDocumentTaskDocumentCacheDbFolderExist(dbName);
            FileManagement.CreateSubDirectoryIfNotExist(Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName), WebCacheStorageFolder);
            FileManagement.CreateSubDirectoryIfNotExist(Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName, WebCacheStorageFolder), "js");
            FileManagement.CreateSubDirectoryIfNotExist(Path.Combine(FileManagement.DocumentPath, "TaskDocumentCache", dbName, WebCacheStorageFolder), "css");
        }

        private enum FileType
        {
            /// <summary>
            /// Value 0, used as the library-table filter in LoadHtmlAndCreateLocalLibraries.
            /// </summary>
            BrarariaScript,
            BrarariaScriptLibrary,
            HTML,
            JavaScript,
            Stylesheet
        }
    }
}
