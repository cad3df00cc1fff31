/*
 * Stores and looks up table definitions in the main local database as SysObject rows with Type 0.
 * SaveAppObjectInDb keeps each Table element's XML as UTF-8 bytes under its tableName and version.
 * The lookup and delete helpers load all SysObject rows and filter them in memory by name and
 * version. Failures are caught and reported as ProcessError sending tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LannoVex.internalTable;
using System.Xml.Linq;
using LannoVex.DL;
using LannoVex.TaskManagement;

namespace LannoVex.SQLite
{
	internal class AppObjectParser
	{

		public static int SaveAppObjectInDb (ref XElement xmlDoc)
		{
			return SaveAppObj (ref xmlDoc);
		}

		public static bool ExistsAppObjectInDb (SysObjectHelper confData)
		{
			// True when a row with the same name exists at any other version, higher or lower.
			return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItems<SysObject> ().Any (x => x.Type == 0 && x.ObjectName == confData.ObjectName && (x.Version != confData.Version));
		}

		public static SysObject GetAppObjectInDb (SysObjectHelper confData)
		{
			return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItems<SysObject> ().FirstOrDefault (x => x.Type == 0 && x.ObjectName == confData.ObjectName && x.Version == confData.Version);
		}

		public static int DeleteAppObjectInDb (IEnumerable<SysObjectHelper> confData)
		{

			// Each helper removes at most the first row with the same name and a lower version;
			// the delete counts are summed.
			return confData.Sum(confDataDel => LocalDatabaseSwitch.GetInstance(DatabaseType.Main).DeleteItem<SysObject>(
				LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItems<SysObject>().FirstOrDefault(x => x.Type == 0 && x.ObjectName == confDataDel.ObjectName && (x.Version < confDataDel.Version))));
		}

		private static int SaveAppObj (ref XElement xDoc)
		{
			AppObjects result = new AppObjects ();

			try {

				// Searches the whole owning document, not just xDoc; a detached element has no
				// Document, which the outer catch turns into a return of 0.
				foreach (var item in xDoc.Document.Descendants ("Tables").Descendants ("Table")) {
					try {
						
						bool isLoad = true;
						if (item.Attribute ("todo") != null && item.Attribute ("todo").Value != null) {
							isLoad = item.Attribute ("todo").Value !=  "2";
						}
						if (isLoad) {

							// A missing version attribute makes the int cast throw, so that table
							// is reported and skipped while the loop continues.
							result._AppObjects.Add (new SysObject {
								Type = 0,
								ObjectName = (string)item.Attribute ("tableName"),
								Version = (int)item.Attribute ("version"),
								MetaData = System.Text.Encoding.UTF8.GetBytes (item.ToString ())
							});
						}
					} catch (Exception ex) {

						TaskManager.CreateSendingTask ( 
							LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskSubType.ProcessError,
							new RequestObject {
							ProcessId = string.Empty,
							Data = System.Text.UTF8Encoding.UTF8.GetBytes ("<errorMessage><![CDATA[" + string.Format ("ERROR deserializing downloaded Deserialize App Object XML:{0} : {1}", ex.Message, item) + "]]></errorMessage>"),
							Message = string.Format ("ERROR deserializing downloaded Deserialize App Object XML:{0} : {1}", ex.Message, item)
						});
					}
				}

				return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).SaveItems (result._AppObjects);

			} catch (Exception immex) {
				TaskManager.CreateSendingTask ( 
					LannoVex.TaskManagement.Helper.TaskHelperObjects.TaskSubType.ProcessError,
					new RequestObject {
					ProcessId = string.Empty,
					Data = System.Text.UTF8Encoding.UTF8.GetBytes ("<errorMessage><![CDATA[" + "ERROR deserializing downloaded Deserialize App Object XML:" + immex.Message + "]]></errorMessage>"),
					Message = "ERROR deserializing downloaded Deserialize App Object XML:" + immex.Message
				}); 
			}

			return 0;
		}

		/// <summary>
		/// Falls back to the input text when it is not valid Base64.
		/// </summary>
		private static string TryToDecodeObjectName (string base64ObjectName)
		{
			try {
				byte[] base64Bytes = Convert.FromBase64String (base64ObjectName);
				return Encoding.UTF8.GetString (base64Bytes);
			} catch (Exception) {
				return base64ObjectName;//Could not decode text. We return the unical text that we received.
			}
		}
	}

}
