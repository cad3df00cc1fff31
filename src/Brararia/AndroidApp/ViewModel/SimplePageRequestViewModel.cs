/*
 * Carries out device requests started by page scripts and answers each one through the request's
 * result object. The model's StartRequest notification hands the script arguments to StartRequest
 * on the UI thread. StartRequest parses the command and either answers at once or launches an
 * activity under a request code. The hosting activity must pass its results to OnActivityResult,
 * which matches the code and answers the model's current request. The result file path and the
 * export content wait in fields between the launch and that call.
 */
using System;
using Android.App;
using Android.Content;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.Presenter;
using Brararia.AndroidApp.ViewLayer.SpecialViews;
using EldeNo;
using EldeNo.Model;
using EldeNo.Model.PageRequest;
using LannoVex;
using LannoVex.BL;
using LannoVex.TL;

namespace Brararia.AndroidApp.ViewModel
{
    /// <summary>
    /// Carries out the device requests a page script starts (signature, camera, barcode, picture
    /// edit, links, e-mail, plug-ins, language) and answers the script with their result.
    /// </summary>
    public class SimplePageRequestViewModel : AndroidBaseViewModel
    {
        /// <summary>
        /// These codes are given to StartActivityForResult and matched in OnActivityResult. PLUGIN
        /// and EXTERNALAPP share RequestPlugin because both answer with the bytes of the file at
        /// _resultFilePath.
        /// </summary>
        const int RequestSign = 1001;
        const int RequestCamera = 1002;
        const int RequestEditImage = 1003;
        const int RequestPlugin = 1004;
        const int RequestImportFile = 1005;
        const int RequestExportFile = 1006;

        readonly OnlinePageActivity _activity;
        readonly SimplePageRequestModel _model;

        /// <summary>
        /// File the camera or plug-in writes its answer to.
        /// </summary>
        string _resultFilePath;

        /// <summary>
        /// Content EXPORTFILE writes to the place the user chose.
        /// </summary>
        byte[] _exportContent;

        public SimplePageRequestViewModel(OnlinePageActivity activity, SimplePageRequestModel model) : base(model)
        {
            _activity = activity;
            _model = model;
        }

        public override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            // Only the StartRequest notification starts anything, and only while script arguments
            // are set. The arguments are copied into a local first, so the work posted to the UI
            // thread keeps them even if the model changes before it runs.
            if (propertyName == nameof(SimplePageRequestModel.StartRequest) && _model.ScriptArgs != null)
            {
                var args = _model.ScriptArgs;
                ThreadingUtil.RunOnUiThread(() => StartRequest(args));
            }
        }

        async void StartRequest(PageEventArgs args)
        {
            try
            {
                // The command is matched to the enum name ignoring case, so "camera" selects
                // CAMERA. A name not in the enum makes Enum.Parse throw, and the catch answers
                // with that exception.
                switch ((PageScriptCallParameter)Enum.Parse(typeof(PageScriptCallParameter), args.Command, true))
                {
                    case PageScriptCallParameter.SIGN:
                        // Parm0 and Parm1 are passed as strings, and Parm2 counts only if it is
                        // the bool true. The signature arrives later in OnActivityResult.
                        _activity.StartActivityForResult(SignpadActivity.CreateIntent(_activity, args.Parm0?.ToString(), args.Parm1?.ToString(), args.Parm2 is bool showBgDescription && showBgDescription), RequestSign);
                        break;
                    case PageScriptCallParameter.CAMERA:
                        // The returned path is where the picture is expected; OnActivityResult
                        // reads it under RequestCamera.
                        _resultFilePath = AndroidHelper.TakePicture(_activity, RequestCamera);
                        break;
                    case PageScriptCallParameter.EDITIMAGE:
                        _activity.StartActivityForResult(ScribbleActivity.CreateIntent(_activity), RequestEditImage);
                        break;
                    case PageScriptCallParameter.PLUGIN:
                        _resultFilePath = AndroidHelper.NamirialStartPluginWithFile(_activity, args.Parm0?.ToString(), ToBytes(args.Parm1), ToBytes(args.Parm2), ToBytes(args.Parm3), RequestPlugin);
                        break;
                    case PageScriptCallParameter.EXTERNALAPP:
                        var content = ToBytes(args.Parm0);
                        _resultFilePath = AndroidHelper.ApcStartPluginWithFile(_activity, ref content, Session.GetInstance().BrarariaInternalUser, RequestPlugin);
                        break;
                    case PageScriptCallParameter.BARCODE:
                        // An exception from the scan is rethrown after the await inside the try,
                        // so the catch still answers. A null scan answers with an empty string.
                        var scan = await ((App)_activity.Application).GetBarcodeScanner().Scan();
                        args.Result.SetResultValue(scan?.Text ?? string.Empty);
                        break;
                    case PageScriptCallParameter.URI:
                    case PageScriptCallParameter.URL:
                        args.Result.SetResultValue(AndroidHelper.OpenUri(args.Parm0?.ToString()));
                        break;
                    case PageScriptCallParameter.TELEPHONE:
                        args.Result.SetResultValue(AndroidHelper.OpenUri("tel:" + args.Parm0));
                        break;
                    case PageScriptCallParameter.MAPS:
                        // The search text is escaped, so "Main St 1" becomes
                        // "geo:0,0?q=Main%20St%201"; a null Parm0 searches for an empty string.
                        args.Result.SetResultValue(AndroidHelper.OpenUri("geo:0,0?q=" + Uri.EscapeDataString(args.Parm0?.ToString() ?? string.Empty)));
                        break;
                    case PageScriptCallParameter.EMAIL:
                        // SetResultValue is handed to SendEmail as the call-back that answers the
                        // script. An attachment is passed only when Parm5 is a non-empty string.
                        AppModel.Singleton.SendEmail(args.Parm0?.ToString(), args.Parm1?.ToString(), args.Parm2?.ToString(), args.Parm3?.ToString(), args.Parm4?.ToString(),
                            args.Result.SetResultValue, args.Parm5 is string attachment && attachment != string.Empty ? new[] { attachment } : null);
                        break;
                    case PageScriptCallParameter.SETLANGUAGE:
                        AppModel.Singleton.TranslationsHelper.ChangePrimaryAppLanguage(args.Parm0?.ToString());
                        args.Result.SetResultValue(true);
                        break;
                    case PageScriptCallParameter.IMPORTFILE:
                        // IMPORTFILE([mimeType]): the content of the file the user picks.
                        _activity.StartActivityForResult(new Intent(Intent.ActionGetContent).AddCategory(Intent.CategoryOpenable).SetType(args.Parm0?.ToString() ?? "*/*"), RequestImportFile);
                        break;
                    case PageScriptCallParameter.EXPORTFILE:
                        // EXPORTFILE(fileName, content): saved where the user chooses.
                        _exportContent = ToBytes(args.Parm1);
                        _activity.StartActivityForResult(new Intent(Intent.ActionCreateDocument).AddCategory(Intent.CategoryOpenable)
                            .SetType(FileHelper.GetFileInformation(args.Parm0?.ToString() ?? "", "txt").MimeType).PutExtra(Intent.ExtraTitle, args.Parm0?.ToString()), RequestExportFile);
                        break;
                    case PageScriptCallParameter.OPENFILE:
                        // OPENFILE(fileName, content): shown by the app that views its type.
                        var fileInfo = FileHelper.GetFileInformation(args.Parm0?.ToString() ?? "", "txt");
                        // The temp file is shared through the app's FileProvider with read
                        // permission. The script is answered true once the viewer starts, not when
                        // it closes.
                        var file = FileHelper.CreateTempFile(ToBytes(args.Parm1), fileInfo.TempFileName, _activity);
                        _activity.StartActivity(new Intent(Intent.ActionView).SetDataAndType(AndroidX.Core.Content.FileProvider.GetUriForFile(_activity, App.FileProviderString, file), fileInfo.MimeType)
                            .AddFlags(ActivityFlags.GrantReadUriPermission));
                        args.Result.SetResultValue(true);
                        break;
                    default:
                        // Commands that parse but have no case here answer with an exception
                        // object instead of throwing.
                        args.Result.SetResultValue(new Exception($"The request {args.Command} is not supported on this device."));
                        break;
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"SimplePageRequestViewModel->StartRequest, command:{args.Command}, exception:{e.Message}");
                args.Result?.SetResultValue(e);
            }
        }

        /// <summary>
        /// Answers the pending request from the result of the activity it started.
        /// </summary>
        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // The result comes from the model's current script arguments, not from the launched
            // request; with none pending, the activity result is dropped.
            var result = _model.ScriptArgs?.Result;
            if (result == null)
                return;

            try
            {
                var ok = resultCode == Result.Ok;
                // A request code with no case here leaves the result unanswered.
                switch (requestCode)
                {
                    case RequestSign:
                        // On OK this answers with the signature bytes from the intent extra; on
                        // cancel it answers false.
                        result.SetResultValue(ok ? (object)data?.GetByteArrayExtra(SignpadActivity.IMAGE_DATA_KEY) : false);
                        break;
                    case RequestCamera:
                    case RequestPlugin:
                        // Camera and plug-ins answer with the file's bytes only if the result is
                        // OK and the file exists; a cancel or a missing file answers false.
                        result.SetResultValue(ok && System.IO.File.Exists(_resultFilePath) ? (object)System.IO.File.ReadAllBytes(_resultFilePath) : false);
                        break;
                    case RequestImportFile:
                        // The picked content is copied whole into memory and answered as bytes; a
                        // cancel or no content URI answers false.
                        if (ok && data?.Data != null)
                            using (var input = _activity.ContentResolver.OpenInputStream(data.Data))
                            using (var bytes = new System.IO.MemoryStream())
                            {
                                input.CopyTo(bytes);
                                result.SetResultValue(bytes.ToArray());
                            }
                        else
                            result.SetResultValue(false);
                        break;
                    case RequestExportFile:
                        if (ok && data?.Data != null)
                            using (var output = _activity.ContentResolver.OpenOutputStream(data.Data))
                                output.Write(_exportContent, 0, _exportContent.Length);
                        // This is true only when the content was written, that is, OK with a
                        // target URI.
                        result.SetResultValue(ok && data?.Data != null);
                        break;
                    case RequestEditImage:
                        // The picture activity stores the edited picture itself and sets no result code.
                        result.SetResultValue(true);
                        break;
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"SimplePageRequestViewModel->OnActivityResult, requestCode:{requestCode}, exception:{e.Message}");
                result.SetResultValue(e);
            }
        }

        /// <summary>
        /// Byte arrays pass unchanged. Any other value becomes its string in UTF-8, so 42 gives the
        /// bytes of "42", and null gives an empty array.
        /// </summary>
        static byte[] ToBytes(object value) => value as byte[] ?? System.Text.Encoding.UTF8.GetBytes(value?.ToString() ?? string.Empty);
    }
}
