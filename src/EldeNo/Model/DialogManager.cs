using System;
using System.Collections.Generic;
using System.Linq;
using Brararia.AppTranslation;
using LannoVex.TL;
using EldeNo.Queueing;
using EldeNo.Tools;

namespace EldeNo.Model
{
	/// <summary>
	/// Defines a state model to track any open dialogs.
	/// Queues dialogs and runs them in their order of invocation.
	/// This is necessary for dialogs that are run async and
	/// cannot perform callbacks. One example is the Script Engine.
	/// </summary>
	public class DialogManager : BaseModel
	{
		public enum DialogType
		{
			/// <summary>
			/// Confirm dialog that shows yes/no.
			/// </summary>
			Confirm,

			/// <summary>
			/// Info dialog that shows Ok, or a yes and a no button with an input field for the user to type something.
			/// </summary>
			Info,

			/// <summary>
			/// Error dialog that shows Dismiss.
			/// </summary>
			Error,

			/// <summary>
			/// Dialog that requests a password. Shows and input field for the user to enter the password.
			/// </summary>
			PasswordRequest,

			/// <summary>
			/// Choice list dialog that shows options, Ok and Cancel.
			/// </summary>
			StringMenu
		}

		/// <summary>
		/// Defines a button that is shown on a dialog.
		/// This button can have text and can be null.
		/// </summary>
		public class DialogButton
		{
			/// <summary>
			/// Text of the button.
			/// </summary>
			public string Text { get; private set; }

			/// <summary>
			/// Action that is performed once clicked.
			/// </summary>
			private readonly Action<Dialog> _clickAction;

			/// <summary>
			/// Creates a new instance.
			/// </summary>
			public DialogButton(string text, Action<Dialog> clickAction = null)
			{
				Text = text;
				this._clickAction = clickAction;
			}

			/// <summary>
			/// Sets the passed dialog as the answer.
			/// This will finish the passed dialog.
			/// </summary>
			public void SetAsAnswer(DialogManager dialogManager, Dialog dialog)
			{
				try
				{
					if (dialogManager._dialogs.Count == 0)
					{
						DebugUtil.LogError("DialogManager->SetAsAnswer, Queue is empty");
						return;
					}
					// Only the dialog at the head of the queue may be answered. Answering any
					// other dialog throws and is logged below, leaving the queue unchanged.
					if (dialogManager._dialogs.Peek() != dialog)
					{
						throw new Exception("Dialog SetAnswer doesn't match.");
					}
					// The dialog is removed before the click action runs, so an action that adds a
					// new dialog queues it behind the remaining ones instead of answering itself
					// twice.
					dialogManager._dialogs.Dequeue();

					this._clickAction?.Invoke(dialog);

					// The current dialog is refreshed after the action, so any dialog the action
					// enqueued is already counted when the next head is picked.
					dialogManager.UpdateCurrentDialog();
				}
				catch (Exception e)
				{
					// Forward user crash
					if(e.Message.Contains("user created crash for log purpose"))
					{
						// Exceptions whose message contains this text are rethrown to the caller;
						// every other exception is only logged and swallowed.
						throw;
					}

					DebugUtil.LogError($"DialogManager->SetAsAnswer, exception:{e.Message}, stack:{e.StackTrace}");
				}
			}
		}

		/// <summary>
		/// Defines a dialog to be shown in the UI.
		/// </summary>
		public class Dialog
		{
			public DialogType Type { get; private set; }

			public string Message { get; private set; }

			public bool ShowInputAsPassword { get; private set; } 

			/// <summary>
			/// Public field so the UI can write the typed text; click actions read it from the
			/// dialog passed to them.
			/// </summary>
			public string InputText = "";

			public string[] Options { get; private set; }

			/// <summary>
			/// Number (1-based) of the option the user chose in a string menu, 0 for none; written by the UI.
			/// </summary>
			public int ChosenOption;

			public DialogButton YesButton { get; private set; }
			public DialogButton NoButton { get; private set; }
			public DialogButton DismissButton { get; private set; }

			private Dialog(DialogType type, string message)
			{
				this.Type = type;
				this.Message = message;
			}

			private static string GetDefaultYesText()
			{
				return StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.YES);
			}

			private static string GetDefaultNoText()
			{
				return StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.NO);
			}

			private static string GetDefaultCancelText()
			{
				return StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.CANCEL);
			}

			private static string GetDefaultOkText()
			{
				return StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.OK);
			}

			/// <summary>
			/// Creates a new error dialog that shows an Ok-Button.
			/// </summary>
			public static Dialog CreateError(string message, Action<Dialog> dismissAction = null)
			{
				return new Dialog(DialogType.Error, message)
				{
					DismissButton = new DialogButton(GetDefaultOkText(), dismissAction)
				};
			}

			/// <summary>
			/// Creates a new info dialog that shows an Ok-Button.
			/// </summary>
			public static Dialog CreateInfo(string message, Action<Dialog> dismissAction = null)
			{
				return new Dialog(DialogType.Info, message)
				{
					DismissButton = new DialogButton(GetDefaultOkText(), dismissAction)
				};
			}

			/// <summary>
			/// Creates a new yes/no style confirm dialog.
			/// </summary>
			public static Dialog CreateConfirm(string message,  Action<Dialog> yesAction,  Action<Dialog> noAction = null)
			{
				return new Dialog(DialogType.Confirm, message)
				{
					YesButton = new DialogButton(GetDefaultYesText(), yesAction),
					NoButton = new DialogButton(GetDefaultNoText(), noAction)
				};
			}

			/// <summary>
			/// Creates a new password request dialog.
			/// </summary>
			public static Dialog CreatePasswordRequest(string message,  Action<Dialog> yesAction)
			{
				return new Dialog(DialogType.PasswordRequest, message)
				{
					YesButton = new DialogButton(GetDefaultOkText(), yesAction),
					DismissButton = new DialogButton(GetDefaultCancelText())
				};
			}

			/// <summary>
			/// Creates a completely customized confirm dialog using
			/// custom buttons, as well as actions to be performed on clicking said buttons.
			/// </summary>
			public static Dialog CreateCustomConfirm(string message, string yesText, string noText, string dismissText = null, Action<Dialog> yesAction = null, Action<Dialog> noAction = null, Action<Dialog> dismissAction = null)
			{
				var dialog = new Dialog(DialogType.Confirm, message)
				{
					YesButton = new DialogButton(yesText, yesAction),
					NoButton = new DialogButton(noText, noAction)
				};
				// A dismiss button exists only when dismissText is given; a dismiss action without
				// text throws instead of being silently dropped.
				if (dismissText != null)
				{
					dialog.DismissButton = new DialogButton(dismissText, dismissAction);
				}
				else if (dismissAction != null)
				{
					throw new ArgumentException("dismissAction requires a dismissText");
				}

				return dialog;
			}

			/// <summary>
			/// Creates a choice list of the options with the standard choice (1-based) pre-selected.
			/// </summary>
			public static Dialog CreateStringMenu(string[] options, int standardChoice, Action<Dialog> okAction, Action<Dialog> cancelAction)
			{
				return new Dialog(DialogType.StringMenu, null)
				{
					Options = options,
					ChosenOption = standardChoice,
					YesButton = new DialogButton(GetDefaultOkText(), okAction),
					DismissButton = new DialogButton(GetDefaultCancelText(), cancelAction)
				};
			}

			/// <summary>
			/// Creates a dialog with an input field.
			/// </summary>
			public static Dialog CreateInput(string message, bool showInputAsPassword, Action<Dialog> yesAction, Action<Dialog> dismissAction)
			{
				// Input dialogs reuse the Info type and are told apart from plain info dialogs by
				// having a YesButton.
				return new Dialog(DialogType.Info, message)
				{
					YesButton = new DialogButton(GetDefaultYesText(), yesAction),
					DismissButton = new DialogButton(GetDefaultNoText(), dismissAction),
					ShowInputAsPassword = showInputAsPassword
				};
			}
		}

		/// <summary>
		/// The current dialog that needs to be answer to by the user.
		/// </summary>
		public readonly ModelDependencyProperty<Dialog> CurrentDialog = new ModelDependencyProperty<Dialog>(nameof(CurrentDialog)).SetDefault(null);

		/// <summary>
		/// Queue of dialogs to be processed and resultet by the UI and / or logic.
		/// </summary>
		private readonly Queue<Dialog> _dialogs = new Queue<Dialog>();

		public DialogManager()
			: base()
		{
			RegisterProperties(CurrentDialog);

			// The handlers stay attached to the bridge singleton, which therefore keeps this
			// manager alive.
			LSGUIControllerBridge.Instance.GUIDirectConfirmationEvent += Instance_GUIDirectConfirmationEvent;
			LSGUIControllerBridge.Instance.GUIDModalMessageEvent += Instance_GUIDModalMessageEvent;
			LSGUIControllerBridge.Instance.GUIDirectStringMenuEvent += Instance_GUIDirectStringMenuEvent;
		}

		private void Instance_GUIDirectStringMenuEvent(object sender, PromptEventArgs e)
		{
			AddDialog(Dialog.CreateStringMenu(LSGUIControllerBridge.Instance.GUIStringMenuOptionString.Split(','), LSGUIControllerBridge.Instance.GUIStringMenuStandardChoice,
				(a) => { e.Result.Confirm(a.ChosenOption); }, (a) => { e.Result.Confirm(0); }));
		}

		private void Instance_GUIDModalMessageEvent(object sender, PromptEventArgs e)
		{
			AddDialog(Dialog.CreateInfo(LSGUIControllerBridge.Instance.ModalMessageText, (a) => {
				// The prompt's result is only completed when the user dismisses the dialog, so the
				// waiting caller blocks until then.
				e.Result.SetResult(true);
			}));
		}

		private void Instance_GUIDirectConfirmationEvent(object sender, PromptEventArgs e)
		{
			AddDialog(Dialog.CreateConfirm(LSGUIControllerBridge.Instance.GUIConfirmDialogQuestion, (a) =>
			{
				e.Result.Confirm(true);
			}, (a) =>
			{
				e.Result.Confirm(false);
			}));
		}

		/// <summary>
		/// Adds the passed dialog to the queue.
		/// Will be shown once it's its turn.
		/// </summary>
		public void AddDialog(Dialog dialog)
		{
			_dialogs.Enqueue(dialog);
			UpdateCurrentDialog();
		}

		private void CheckForNullValues()
		{
			// Iterates over a copy because the queue is dequeued inside the loop.
			var array = _dialogs.ToArray();
			// Only leading nulls are removed, stopping at the first non-null dialog; nulls behind
			// it stay until they reach the head.
			foreach (Dialog d in array)
			{
				if (d != null)
				{
					break;
				}
				_dialogs.Dequeue();
			}
		}

		/// <summary>
		/// Updates currend dialog to reflect state of _dialogs
		/// </summary>
		private void UpdateCurrentDialog()
		{
			CheckForNullValues();
			// Shows the head dialog, or null when the queue is empty.
			CurrentDialog.Set(_dialogs.Count == 0 ? null : _dialogs.Peek());
		}

		public void ShowSimpleError(string message, params object[] args)
		{
			// Formatting only happens when args are given, so a message containing braces is
			// passed through unchanged without args.
			if(args != null && args.Length > 0)
			{
				message = string.Format(message, args);
			}
			AddDialog(Dialog.CreateError(message));
		}

		/// <param name="message">Can be a translation key or a string.</param>
		public void ShowSimpleInfo(string message, params object[] args)
		{
			if (args != null && args.Length > 0)
			{
				message = string.Format(message, args);
			}
			AddDialog(Dialog.CreateInfo(message));
		}
	}
}
