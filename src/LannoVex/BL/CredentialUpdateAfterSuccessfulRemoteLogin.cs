using LannoVex.UserManagement;
using TCPIPSocketCommunication;

namespace LannoVex.BL
{
    /// <summary>
    /// Holds a password the user entered again (PW) until the next login reply: on success it becomes
    /// the local password too (User.xml / database key), on failure PW is rolled back.
    /// </summary>
    public class CredentialUpdateAfterSuccessfulRemoteLogin
    {
        private bool _changed;

        public string OldPassword { get; } = Session.GetInstance().pw;

        public bool NeedUpdateCredentials { get; private set; }

        protected virtual string NewPassword => Session.GetInstance().PW;

        internal void ChangePassword()
        {
            _changed = true;
            Session.GetInstance().PW = Session.GetInstance().pw = NewPassword;
            NeedUpdateCredentials = OldPassword != NewPassword;
            CommunicationController.Instance.FirePasswordChangeEvent(this, new PasswordChangeEventArgs(true, string.Empty));
            if (NeedUpdateCredentials)
                UserManager.CheckNeedsUpdateUserCredentialsInXmlConfig();
        }

        internal void ShowError(string message)
        {
            CommunicationController.Instance.FirePasswordChangeEvent(this, new PasswordChangeEventArgs(false, message));
        }

        internal void ClearChangeRequest()
        {
            if (!_changed)
                Session.GetInstance().PW = OldPassword;

            if (Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin == this)
                Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin = null;
        }
    }

    /// <summary>
    /// A password change sent with the next login (NEWPWSETREQUEST).
    /// </summary>
    public class RequestPasswordChangeAndCredentialUpdateAfterSuccessfulRemoteLogin : CredentialUpdateAfterSuccessfulRemoteLogin
    {
        private readonly string _newPassword;

        public RequestPasswordChangeAndCredentialUpdateAfterSuccessfulRemoteLogin(string newPassword)
        {
            _newPassword = newPassword;
            EncodedUserPassword = Session.EncodeUserPassword(newPassword);
        }

        public string EncodedUserPassword { get; }

        protected override string NewPassword => _newPassword;
    }
}
