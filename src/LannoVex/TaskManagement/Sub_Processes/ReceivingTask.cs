/*
 * Stores an incoming task in the Sync database. The exception is data tasks whose entry number is
 * below the last one recorded in the Main database's user setup: these are acknowledged as
 * processed and not stored.
 */
using System.Linq;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using static LannoVex.TaskManagement.Helper.TaskHelperObjects;

namespace LannoVex.TaskManagement.Sub_Processes
{
    class ReceivingTask
    {
        internal static bool Create(SysReceivingTask receiveObj)
        {        
            if (receiveObj.Type == (int)TaskType.Data) {
                var localUserSetup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault();
                if (localUserSetup == null) {
                    throw new System.Exception("could not load User Setup for CheckDataMessageForProcessing");
                }
                // Example: with receivedLastDataEntryNo 120, entry 119 is acknowledged and true is
                // returned, while entry 120 is saved.
                if (receiveObj.EntryNo < localUserSetup.receivedLastDataEntryNo) {
                    ProcessReceivingTask.SendMessageState(TaskSubType.PROCESSED, receiveObj);
                    return true;
                }
            }

            var r = 1 == LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).SaveItem(receiveObj);
            return r;
        }
    }
}
