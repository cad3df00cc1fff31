/*
 * Finds leftover crash report files named brararia_crashreport_* in the temp directory, asks
 * whether and how to send them, collects contact details and uploads the reports as one zip.
 * CheckForCrashReports is the entry point: it goes straight to HandleCrashReportStep1 when
 * auto-send is on, or queues a three-choice dialog otherwise. HandleCrashReportStep1 shows a
 * contact form unless the stored send mode is Always. Every path ends in HandleCrashReportSending,
 * which merges contact details into the reports and then zips and uploads them, or only deletes
 * them. Choices persist through EldeNoPrefs, and exceptions are swallowed throughout.
 */
using System;
using System.IO;
using EldeNo;
using EldeNo.Model;
using EldeNo.Tools;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using LannoVex.Extensions;
using Brararia.AndroidApp.Extensions;
using Brararia.AppTranslation;

namespace Brararia.AndroidApp.Helper
{
    public class AndroidCrashReportHelper
    {
        /// <summary>
        /// Activity used to build the form views and to reach the UI thread for the contact dialog.
        /// </summary>
        private readonly Activity _activity;
        
        public AndroidCrashReportHelper(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Does nothing when no report file exists. Any exception is swallowed, so a failed check
        /// never reaches the caller.
        /// </summary>
        public void CheckForCrashReports()
        {
            try
            {
                EldeNoPrefs prefs = EldeNoPrefs.GetInstance(_activity.ApplicationContext);

                // Only the top level of the temp directory is searched.
                string[] crashReportFiles = Directory.GetFiles(Path.GetTempPath(), "brararia_crashreport_*", SearchOption.TopDirectoryOnly);
                if (crashReportFiles.Length == 0)
                {
                    return;
                }

                // With auto-send stored as on, the choice dialog is skipped.
                if (prefs.AutoSend)
                {
                    HandleCrashReportStep1();
                }
                else
                {

                    // Three choices. The first stores auto-send as true and continues. The second
                    // continues once without storing anything. The third deletes the reports
                    // without uploading them.
                    DialogManager.Dialog dialog = DialogManager.Dialog.CreateCustomConfirm(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_LOG_SEND_MAIL),
                            StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.LOG_SEND_AUTO),
                            StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.LOG_SEND_ONCE),
                            StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.NO),
                            (d) =>
                            {
                                // Rewrites every setting with its current value except autoSend.
                                // The live FileDebugLogger state is passed, so the stored log flag
                                // ends up matching it.
                                prefs.SetContactInfo(prefs.Company, prefs.Email, prefs.Name, prefs.Phone, prefs.ContactInfoSendMode, true, FileDebugLogger.ActivateFileLogging);
                                HandleCrashReportStep1();
                            },
                            (d) =>
                            {
                                HandleCrashReportStep1();
                            },
                            (d) =>
                            {
                                HandleCrashReportSending(false);
                            }
                        );


                    // The dialog is queued with the app model, not shown directly here.
                    AppModel.Singleton.Dialogs.AddDialog(dialog);

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides whether contact details must be asked for. With Always the details were already
        /// given, so sending starts at once. NotSet, Once and Never show the form again.
        /// </summary>
        private void HandleCrashReportStep1()
        {
            EldeNoPrefs prefs = EldeNoPrefs.GetInstance(_activity.ApplicationContext);
            if (prefs.ContactInfoSendMode == EldeNoPrefs.SendMode.Always)
            {
                HandleCrashReportSending(true);
            }
            else
            {
                LinearLayout linearLayout = new LinearLayout(_activity) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };

                linearLayout.Orientation = Android.Widget.Orientation.Vertical;

                string contactInfoName = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_NAME);
                string contactInfoCompany = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_COMPANY);
                string contactInfoEmail = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_EMAIL);
                string contactInfoPhone = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_PHONE);
                
                string dialogTitle = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_HEADER);
                
                EditText editTextName = new EditText(_activity) { Hint = contactInfoName, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
                EditText editTextCompany = new EditText(_activity) { Hint = contactInfoCompany, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
                EditText editTextEmail = new EditText(_activity) { Hint = contactInfoEmail, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
                EditText editTextPhone = new EditText(_activity) { Hint = contactInfoPhone, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();

                linearLayout.AddView(editTextName);
                linearLayout.AddView(editTextCompany);
                linearLayout.AddView(editTextEmail);
                linearLayout.AddView(editTextPhone);

                // Prefills the form with the stored values ("" if never entered), so a repeat
                // prompt only needs corrections.
                editTextName.Text = prefs.Name;
                editTextCompany.Text = prefs.Company;
                editTextEmail.Text = prefs.Email;
                editTextPhone.Text = prefs.Phone;


                // Building and showing the dialog is posted to the UI thread. The edit texts are
                // read only when a button is pressed.
                _activity.RunOnUiThread(() =>
                {
                    AlertDialog dialog = new AlertDialog.Builder(_activity)
                    .SetMessage(dialogTitle)
                    .SetView(linearLayout)
                    .SetPositiveButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_ALWAYS), (a, b) =>
                    {
                        // Each button stores the typed details with its send mode, keeps the
                        // stored auto-send flag, then sends. Never still uploads the reports;
                        // HandleCrashReportSending adds contact details only for Always and Once,
                        // so Never just keeps them out.
                        prefs.SetContactInfo(editTextCompany.Text, editTextEmail.Text, editTextName.Text, editTextPhone.Text, EldeNoPrefs.SendMode.Always, prefs.AutoSend, FileDebugLogger.ActivateFileLogging);
                        HandleCrashReportSending(true);
                    })
                    .SetNeutralButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_ONCE), (a, b) =>
                    {
                        prefs.SetContactInfo(editTextCompany.Text, editTextEmail.Text, editTextName.Text, editTextPhone.Text, EldeNoPrefs.SendMode.Once, prefs.AutoSend, FileDebugLogger.ActivateFileLogging);
                        HandleCrashReportSending(true);
                    })
                    .SetNegativeButton(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UNHANDLED_CONTACT_INFO_NEVER), (a, b) =>
                    {
                        prefs.SetContactInfo(editTextCompany.Text, editTextEmail.Text, editTextName.Text, editTextPhone.Text, EldeNoPrefs.SendMode.Never, prefs.AutoSend, FileDebugLogger.ActivateFileLogging);
                        HandleCrashReportSending(true);
                    })
                    .SetCancelable(false)
                    .Show();

                    dialog?.DeactivateAllButtonCapitalLetters();

                });

            }
        }

        /// <summary>
        /// Static, and gets the preferences through Application.Context, so it does not use
        /// _activity. It lists the files again itself, so it works from whichever dialog path calls
        /// it. Passing send = false deletes the reports without uploading them.
        /// </summary>
        private static void HandleCrashReportSending(bool send)
        {
            EldeNoPrefs prefs = EldeNoPrefs.GetInstance(Android.App.Application.Context);
            string[] crashReportFiles;
            try
            {
                crashReportFiles = Directory.GetFiles(Path.GetTempPath(), "brararia_crashreport_*", SearchOption.TopDirectoryOnly);    
            }
            catch (Exception)
            {
                // If the temp directory cannot be listed, nothing is sent or deleted.
                return;
            }
            
            if (crashReportFiles.Length == 0)
            {
                return;
            }


            // Contact details are merged into the reports only for Always and Once; with Never or
            // NotSet the files are left as they are.
            if ((prefs.ContactInfoSendMode == EldeNoPrefs.SendMode.Always ||
                 prefs.ContactInfoSendMode == EldeNoPrefs.SendMode.Once))
            {
                try
                {
                    string company = prefs.Company;
                    string email = prefs.Email;
                    string name = prefs.Name;
                    string phone = prefs.Phone;

                    // An exception while reading or deleting a file jumps to the outer catch, so
                    // the later files in the list are not rewritten.
                    foreach (string crashReportFile in crashReportFiles)
                    {
                        string fileJson = System.IO.File.ReadAllText(crashReportFile);
                        CrashReport crashReport = null;
                        // If the JSON does not parse, or parses to null (the ContactInfo access
                        // then throws), crashReport stays null.
                        try
                        {
                            crashReport = Newtonsoft.Json.JsonConvert.DeserializeObject<CrashReport>(fileJson);
                            if (crashReport.ContactInfo == null)
                            {
                                crashReport.ContactInfo = new CrashReport.ContactInfoCls();
                            }

                            crashReport.ContactInfo.Company = company;
                            crashReport.ContactInfo.Email = email;
                            crashReport.ContactInfo.Name = name;
                            crashReport.ContactInfo.Phone = phone;
                        }
                        catch (Exception)
                        {

                        }

                        // Deleting and then appending writes the file fresh at the same path with
                        // the updated JSON. A report that could not be parsed is deleted and not
                        // written back.
                        System.IO.File.Delete(crashReportFile);
                        if (crashReport != null)
                        {
                            System.IO.File.AppendAllText(crashReportFile,
                                Newtonsoft.Json.JsonConvert.SerializeObject(crashReport));
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            // Path for the "No" choice: remove the files and skip the upload.
            if (!send)
            {
                try
                {
                    foreach (string crashReportFile in crashReportFiles)
                    {
                        System.IO.File.Delete(crashReportFile);
                    }
                }
                catch (Exception)
                {
                    //can be ignored
                }

                return;
            }

            try
            {
                // Fixed zip path in temp. Its name does not start with brararia_crashreport_, so
                // later checks never list the zip as a report.
                string zipPath = Path.Combine(Path.GetTempPath(), "crashreport_Json.zip");
                var zipper = new AndroidZipper(null);
                zipper.ZipFilePathArray(zipPath, crashReportFiles);
                // The progress, success and error callbacks are empty, so the upload's outcome is
                // not observed here.
                var fileUploader = new HttpFileToBrarariaNavUploader();

                fileUploader?.UploadFileToBrarariaNav(
                    HttpUploadFileSubtype.CrashReport,
                    zipPath,
                s =>
                {
                    // progress
                },
                r =>
                {
                    // result - success
                },
                r =>
                {
                    // result - error / cancel
                },
                "",
                "",
                true,
                "Body Text");
            }
            catch (Exception)
            {
                //can be ignored
            }

            // The report files are deleted once the upload call returns, and also when zipping or
            // uploading threw, because that exception is caught above.
            try
            {
                foreach (string crashReportFile in crashReportFiles)
                {
                    System.IO.File.Delete(crashReportFile);
                }
            }
            catch
            {
                //do nothing, its already sent
            }
        }
    }
}
