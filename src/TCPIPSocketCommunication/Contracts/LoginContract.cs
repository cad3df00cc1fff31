/*
 * Builds the login message: dc 2000 with a one-element dataObj array whose entry is filled from
 * the session singleton at construction. If the session holds a pending password-change request,
 * the entry is the password-request type carrying the new encoded password; otherwise it is the
 * plain type. Both types run the base constructor, so device, user, credential, instance-name and
 * version fields are always populated, and the Token getter reads the current OAuth token when
 * serialized.
 */
using LannoVex.BL;
using LannoVex.Helper;
using LannoVex.RemoteManager;
using LannoVex.TaskManagement;
using LannoVex.Version_Management;
using Newtonsoft.Json;

namespace TCPIPSocketCommunication.Contracts
{
	//dc 2000 - login
	class LoginContract : BaseMessageContract
	{
		public int dc { get; set; } = 2000;
		public DataObjectBase[] dataObj = new DataObjectBase[1];

		public LoginContract()
		{
			if (Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin is RequestPasswordChangeAndCredentialUpdateAfterSuccessfulRemoteLogin passwordRequest)
			{
				this.dataObj[0] = new DataObjectPasswordRequest()
				{
					NEWPWSETREQUEST = passwordRequest.EncodedUserPassword
				};
			}
			else
			{
				this.dataObj[0] = new DataObject()
				{
					DeviceInformation = VersionManager.BuildVersionInfos()
				};
			}

		}

		public class DataObject : DataObjectBase
		{
			public DataObject() : base() { }
		}

		public class DataObjectPasswordRequest : DataObjectBase
		{
			public string NEWPWSETREQUEST { get; set; }
			public DataObjectPasswordRequest() : base() { }
		}

		public class DataObjectBase
		{
			public string AGUID { get; set; }
			public string DID { get; set; }
			public string UN { get; set; }
			public string PW { get; set; }
			public bool USEDBPWENC { get; set; }
			public string DeviceInformation { get; set; }
			public string INB64 { get; set; }
			public object[] DeviceInfo { get; set; } = new object[0];
			/// <summary>
			/// Computed on each read with no setter, so serializing the contract calls into the
			/// session's current OAuth values.
			/// </summary>
			public string Token => Session.GetInstance().CurrentOAuthValues.GetToken();

			public DataObjectBase()
			{
				this.AGUID = Session.GetInstance().BrarariaUserDeviceID;
				this.DID = Session.GetInstance().DeviceID;
				this.UN = Session.GetInstance().UN;
				this.PW = Session.GetInstance().PW;
				this.USEDBPWENC = Session.GetInstance().UseDbPasswordPerEncryption;
				this.INB64 = TCPMessageManager.EncodeToBase64(Session.GetInstance().InstanceName);

				this.DeviceInformation = VersionManager.BuildVersionInfos();
			}

		}
	}
}
