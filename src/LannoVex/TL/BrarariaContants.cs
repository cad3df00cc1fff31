/*
 * Carries requests from the script side to the UI through one shared LSGUIControllerBridge
 * instance. A caller gives a PromptResult or RequestResult a SetResult callback, then calls a Send
 * method. That method stores the payload (question, answer list, menu string or message text) on
 * the bridge's properties, wraps the result or the parameters in an EventArgs type, and raises the
 * matching event. The UI handler reads those properties and answers through Confirm or
 * SetResultValue, which run SetResult and then the optional follow-up action. Dialog requests
 * demand a subscriber, while page, remoting and core requests are dropped when none is attached.
 */
using System;
using LannoVex.UI;

namespace LannoVex.TL
{
    /// <summary>
    /// Answer channel for dialog prompts; the UI handler receives it inside PromptEventArgs and
    /// reports the choice through one of the Confirm overloads.
    /// </summary>
    public class PromptResult
    {
        /// <summary>
        /// Receives the boxed answer; it must be assigned before Confirm or SetResultValue is
        /// called, since both invoke it without a null check.
        /// </summary>
        public Action<object> SetResult { get; set; }

        /// <summary>
        /// Boxes the bool answer into SetResult and only then runs the follow-up action, so the
        /// action runs after the result has been delivered.
        /// </summary>
        public virtual void Confirm(bool result)
        {
            SetResult(result);
            CustomActionAfterSetResult?.Invoke();
        }

        /// <summary>
        /// Same order as the bool overload for integer answers; the int reaches SetResult boxed as
        /// object.
        /// </summary>
        public virtual void Confirm(int result)
        {
            SetResult(result);
            CustomActionAfterSetResult?.Invoke();
        }

        /// <summary>
        /// Es kann eine benutzer definierte Aktion definiert werden, die nach der Bestätigung mit Action(bool)
        /// ausgeführt wird.
        /// </summary>
        public Action CustomActionAfterSetResult { get; set; }

    }

    /// <summary>
    /// Result channel for page and core requests; unlike PromptResult it accepts any object through
    /// a single method.
    /// </summary>
    public class RequestResult
    {
        public Action<object> SetResult { get; set; }

        /// <summary>
        /// Hands the value to SetResult first, then runs CustomActionAfterSetResult if one is
        /// assigned.
        /// </summary>
        public virtual void SetResultValue(object result)
        {
            SetResult(result);
            CustomActionAfterSetResult?.Invoke();
        }

        /// <summary>
        /// Optional follow-up run after each SetResultValue; when null, nothing extra happens.
        /// </summary>
        public Action CustomActionAfterSetResult { get; set; }

    }


    /// <summary>
    /// Event payload for GUIDirectGETUIEvent and CoreDirectRequestEvent: a command string plus nine
    /// positional, untyped parameters whose meaning depends on the command.
    /// </summary>
    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(RequestResult result, string command,
                                                    object parm0,
                                                    object parm1,
                                                    object parm2,
                                                    object parm3,
                                                    object parm4,
                                                    object parm5,
                                                    object parm6,
                                                    object parm7,
                                                    object parm8)
        {
            // Result and Command are fixed at construction, but the parameter slots have public
            // setters, so any handler can replace them.
            Result = result;
            Command = command;
            Parm0 = parm0;
            Parm1 = parm1;
            Parm2 = parm2;
            Parm3 = parm3;
            Parm4 = parm4;
            Parm5 = parm5;
            Parm6 = parm6;
            Parm7 = parm7;
            Parm8 = parm8;
        }

        public RequestResult Result { get; private set; }

        public string Command { get; private set; }

        public object Parm0 { get; set; }

        public object Parm1 { get; set; }

        public object Parm2 { get; set; }

        public object Parm3 { get; set; }

        public object Parm4 { get; set; }

        public object Parm5 { get; set; }

        public object Parm6 { get; set; }

        public object Parm7 { get; set; }

        public object Parm8 { get; set; }

    }

    /// <summary>
    /// Payload of GUIRemotingEvent: a command with script code strings for success and failure,
    /// plus the caller's table context.
    /// </summary>
    public class RemotingEventArgs : EventArgs
    {
        /// <summary>
        /// Optional arguments default to no context, a non-silent call, and empty strings for
        /// SyncBehavior and AdditionCommand.
        /// </summary>
        public RemotingEventArgs(string command, string successScriptCode, string failureScriptCode, UITable currentTbl, UITable currentSelectedRecTbl, UITable srcTblId, object context = null, bool isSilentCall = false, string syncBehavior = "", string additionCommand = "")
        {
            Command = command;
            SuccessScriptCode = successScriptCode;
            FailureScriptCode = failureScriptCode;
            CurrentTbl = currentTbl;
            CurrentSelectedRecTbl = currentSelectedRecTbl;
            SrcTblId = srcTblId;
            Context = context;
            IsSilentCall = isSilentCall;
            SyncBehavior = syncBehavior;
            AdditionCommand = additionCommand;
        }
        public string Command { get; set; }

        public string SuccessScriptCode { get; set; }

        public string FailureScriptCode { get; set; }

        public UITable CurrentTbl { get; set; }

        public UITable CurrentSelectedRecTbl { get; set; }

        public UITable SrcTblId { get; set; }

        public object Context { get; set; }

        public string AdditionCommand { get; set; }

        public bool IsSilentCall { get; set; }

        public string SyncBehavior { get; set; }
    }

    /// <summary>
    /// Wraps only the PromptResult; the dialog text, answers or menu options travel on the bridge's
    /// properties, not in this object.
    /// </summary>
    public class PromptEventArgs : EventArgs
    {
        public PromptEventArgs(PromptResult result)
        {
            Result = result;
        }

        public PromptResult Result { get; set; }

    }

    public class PageRequestEventArgs : EventArgs
    {
        /// <summary>
        /// AsPopup is not a constructor argument; SendOpenPageRequest sets it through an object
        /// initializer after construction.
        /// </summary>
        public PageRequestEventArgs(string pageName, UITable pageTable, UITable srcTable, object context = null)
        {
            PageName = pageName;
            PageTable = pageTable;
            SrcTable = srcTable;
            Context = context;
        }

        public string PageName { get; }
        public UITable PageTable { get; }
        public UITable SrcTable { get; }
        public object Context { get; }
        public bool AsPopup { get; set; }
    }

    /// <summary>
    /// Names a page and an integer sender id; both are read-only after construction.
    /// </summary>
    public class UIPageValidationEventArgs : EventArgs
    {
        public UIPageValidationEventArgs(string pageName, int senderId)
        {
            PageName = pageName;
            SenderId = senderId;
        }

        public string PageName { get; }
        public int SenderId { get; }

    }


    /// <summary>
    /// Process-wide singleton: the private constructor and the eagerly created static instance mean
    /// every caller and subscriber shares one set of events and dialog properties.
    /// </summary>
    public sealed class LSGUIControllerBridge
    {
        private static readonly LSGUIControllerBridge _instance = new LSGUIControllerBridge();

        private LSGUIControllerBridge()
        {
        }

        public static LSGUIControllerBridge Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Subscribers to the three prompt events receive a PromptEventArgs and answer through its
        /// Result; the Send methods raise these events synchronously on the caller's thread.
        /// </summary>
        public event EventHandler<PromptEventArgs> GUIDirectConfirmationEvent;

        public event EventHandler<PromptEventArgs> GUIDModalMessageEvent;

        public event EventHandler<PageEventArgs> GUIDirectGETUIEvent;

        public event EventHandler<PromptEventArgs> GUIDirectStringMenuEvent;

        public event EventHandler<PageRequestEventArgs> GUIDirectOpenPageEvent;

        public event EventHandler<PageEventArgs> CoreDirectRequestEvent;

        public event EventHandler<RemotingEventArgs> GUIRemotingEvent;

        /// <summary>
        /// Resets ModalMessageText and GUIConfirmDialogQuestion to empty strings;
        /// GUIConfirmDialogArgs and the string-menu properties keep their values.
        /// </summary>
        public void ClearDialogs()
        {
            _instance.ModalMessageText = "";

            _instance.GUIConfirmDialogQuestion = "";

        }

        /// <summary>
        /// True when at least one handler is attached; without one, SendRemotingRequest does
        /// nothing, so callers can check this first.
        /// </summary>
        public bool GUIRemotingEventIsBounded
        {
            get
            {
                return (_instance.GUIRemotingEvent != null);
            }
        }

        /// <summary>
        /// Same check for GUIDirectGETUIEvent, which SendPageRequest raises only when it has a
        /// subscriber.
        /// </summary>
        public bool GUIDirectGETUIEventIsBounded
        {
            get
            {
                return (_instance.GUIDirectGETUIEvent != null);
            }
        }

        /// <summary>
        /// Question of the DirectConfirmation to be displayed.
        /// </summary>
        public string GUIConfirmDialogQuestion { get; set; }

        /// <summary>
        /// Possible Answers of the DirectConfimation.
        /// </summary>
        public string[] GUIConfirmDialogArgs { get; set; }

        public string GUIStringMenuOptionString { get; set; }

        public int GUIStringMenuStandardChoice { get; set; }

        public string ModalMessageText { get; set; }

        public bool DeactivateGuiPageRequest;

        /// <summary>
        /// Stores the message before raising the event so the handler can read ModalMessageText.
        /// With no subscriber it throws ScriptException instead of returning, because nothing would
        /// ever answer the PromptResult.
        /// </summary>
        internal void SendModalMessageDialog(string message, PromptResult result)
        {
            ModalMessageText = message;

            if (_instance.GUIDModalMessageEvent != null)
            {
                _instance.GUIDModalMessageEvent(this, new PromptEventArgs(result));
            }
            else
            {
                throw new ScriptException("no registered Listener for Event sendConfirmDialog!");
            }
        }

        /// <summary>
        /// Question and answer list are stored before the event is raised; a call with no extra
        /// arguments stores an empty array, e.g. SendConfirmDialog(q, r) leaves
        /// GUIConfirmDialogArgs with length 0.
        /// </summary>
        internal void SendConfirmDialog(string question, PromptResult result, params string[] args)
        {
            GUIConfirmDialogQuestion = question;
            GUIConfirmDialogArgs = args;

            if (_instance.GUIDirectConfirmationEvent != null)
            {
                _instance.GUIDirectConfirmationEvent(this, new PromptEventArgs(result));
            }
            else
            {
                throw new ScriptException("no registered Listener for Event sendConfirmDialog!");
            }
        }

        /// <summary>
        /// Without a subscriber the request is dropped with no error, unlike the dialog methods,
        /// which throw.
        /// </summary>
        internal void SendRemotingRequest(string command, string successScriptCode, string failureScriptCode, UITable currentTbl, UITable currentSelectedRecTbl, UITable srcTblId, object context = null, bool isSilentCall = false, string syncBehavior = "", string additionCommand = "")
        {
            _instance.GUIRemotingEvent?.Invoke(this, new RemotingEventArgs(command, successScriptCode, failureScriptCode, currentTbl, currentSelectedRecTbl, srcTblId, context, isSilentCall, syncBehavior, additionCommand));
        }


        /// <summary>
        /// Stores the option string and default choice for the handler to read; like the other
        /// dialogs, it throws ScriptException if nobody listens.
        /// </summary>
        internal void SendStringMenuDialog(string optionString, int standardChoice, PromptResult result)
        {
            GUIStringMenuOptionString = optionString;
            GUIStringMenuStandardChoice = standardChoice;

            if (_instance.GUIDirectStringMenuEvent != null)
            {
                _instance.GUIDirectStringMenuEvent(this, new PromptEventArgs(result));
            }
            else
            {
                throw new ScriptException("no registered Listener for Event sendStringMenuDialog!");
            }
        }

        /// <summary>
        /// All nine parameters are required here, whereas SendCoreDirectPageRequest defaults them
        /// to null; with no subscriber the RequestResult is never completed.
        /// </summary>
        internal void SendPageRequest(RequestResult result, string command,
                                                            object parm0,
                                                            object parm1,
                                                            object parm2,
                                                            object parm3,
                                                            object parm4,
                                                            object parm5,
                                                            object parm6,
                                                            object parm7,
                                                            object parm8)
        {
            _instance.GUIDirectGETUIEvent?.Invoke(this, new PageEventArgs(result, command, parm0, parm1, parm2, parm3, parm4, parm5, parm6, parm7, parm8));
        }

        /// <summary>
        /// Raises GUIDirectOpenPageEvent with AsPopup copied from the argument; the defaults are no
        /// context and no popup.
        /// </summary>
        internal void SendOpenPageRequest(string pageName, UITable pageTable, UITable srcTable, object context = null, bool asPopup = false)
        {
            _instance.GUIDirectOpenPageEvent?.Invoke(this, new PageRequestEventArgs(pageName, pageTable, srcTable, context)
            {
                AsPopup = asPopup
            });
        }

        /// <summary>
        /// Goes to CoreDirectRequestEvent rather than GUIDirectGETUIEvent; unspecified slots arrive
        /// as null, e.g. passing only parm0 leaves Parm1 through Parm8 null.
        /// </summary>
        internal void SendCoreDirectPageRequest(RequestResult result, string command, object parm0 = null, object parm1 = null,
                                                            object parm2 = null,
                                                            object parm3 = null,
                                                            object parm4 = null,
                                                            object parm5 = null,
                                                            object parm6 = null,
                                                            object parm7 = null,
                                                            object parm8 = null)
        {
            _instance.CoreDirectRequestEvent?.Invoke(this, new PageEventArgs(result, command, parm0, parm1, parm2, parm3, parm4, parm5, parm6, parm7, parm8));
        }
    }
}
