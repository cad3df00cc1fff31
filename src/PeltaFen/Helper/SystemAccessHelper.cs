/*
 * Runs each data-gathering job for a remote support request on a thread-pool task and reports the
 * outcome through callbacks instead of a return value. Each method calls finished with its result
 * or failure with the caught exception, on the pool thread and never on the caller's thread. The
 * finished call sits inside the try block, so if the callback itself throws, failure is invoked as
 * well. The table snapshot reads task tables from the Sync database and user setup from the Main
 * database. Platform information and log messages come from delegates on UIAppSupport.
 */
using LannoVex;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.UI;
using LannoVex.Version_Management;
using PeltaFen.ClassExtenions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PeltaFen.Helper
{
    internal class SystemAccessHelper
    {
        /// <summary>
        /// Both callbacks are optional. If failure is null, an exception is swallowed and nothing
        /// tells the caller that the snapshot was not produced.
        /// </summary>
        internal static void CreateTransferTableSnapShot(Action<SystemTransferTableExtractions> finished, Action<Exception> failure)
        {
            Task.Run(() =>
                     {
                         try
                         {
                             finished?.Invoke(new SystemTransferTableExtractions
                                              {
                                                  SystemSendingTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().ToList(),
                                                  SystemReceivingTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().ToList(),
                                                  SystemHttpTransferTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().ToList(),
                                                  Setup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault()
                                              });
                         }
                         catch (Exception e)
                         {
                             failure?.Invoke(e);
                         }
                     });
        }

        /// <summary>
        /// If the delegate is missing, the method throws its own exception so that failure gets it.
        /// A delegate that returns null still reaches finished, and finished must then handle a
        /// null list.
        /// </summary>
        internal static void GetAllUiGetMessages(Action<List<byte[]>> finished, Action<Exception> failure)
        {
            Task.Run(() =>
                     {
                         try
                         {
                             if (UIAppSupport.DelegateAllUiGetMessages == null) throw new Exception("Delegate is not initialized");
                             finished?.Invoke(UIAppSupport.DelegateAllUiGetMessages?.Invoke());
                         }
                         catch (Exception e)
                         {
                             failure?.Invoke(e);
                         }
                     });
        }

        /// <summary>
        /// Has the same null-delegate guard as GetAllUiGetMessages, so an unset delegate ends in
        /// failure rather than a null result.
        /// </summary>
        internal static void GetDeviceVersionInformation(Action<DeviceVersionInformation> finished, Action<Exception> failure)
        {
            Task.Run(() =>
                     {
                         try
                         {
                             if (UIAppSupport.DelegateGetPlatformInformation == null) throw new Exception("Delegate is not initialized");
                             finished?.Invoke(UIAppSupport.DelegateGetPlatformInformation?.Invoke());
                         }
                         catch (Exception e)
                         {
                             failure?.Invoke(e);
                         }
                     });
        }

        /// <summary>
        /// Walks the file system on a pool thread, because a deep folder tree can take long to
        /// enumerate.
        /// </summary>
        internal static void GetFilesAsJsonTree(Action<DeviceFileSystemTreeNode> finished, Action<Exception> failure)
        {
            Task.Run(() =>
                     {
                         try
                         {
                             finished?.Invoke(LocalFileSystemTree.GetFileStructureTree());
                         }
                         catch (Exception e)
                         {
                             failure?.Invoke(e);
                         }
                     });
        }

        /// <summary>
        /// Collects everything in one call. Unlike the single-item methods, it reads the two
        /// delegates with ?. and no guard, so an unset delegate leaves DeviceVersionInformation or
        /// Log null instead of calling failure. Any database or file-system exception aborts the
        /// whole object.
        /// </summary>
        internal static void ExtractAllDataForDirectImport(Action<AllDataForDirectImport> finished, Action<Exception> failure)
        {
            Task.Run(() =>
                     {
                         try
                         {
                             finished?.Invoke(new AllDataForDirectImport
                                              {
                                                  SystemTransferTableExtractions = new SystemTransferTableExtractions
                                                                                   {
                                                                                       SystemSendingTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysSendingTask>().ToList(),
                                                                                       SystemReceivingTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetItemsTasks<SysReceivingTask>().ToList(),
                                                                                       SystemHttpTransferTasks = LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).GetSysTransferTracking<SysTransferTracking>().ToList(),
                                                                                       Setup = LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItemsSysUserSetup<SysUserSetup>().FirstOrDefault()
                                                                                   },
                                                  DeviceVersionInformation = UIAppSupport.DelegateGetPlatformInformation?.Invoke(),
                                                  DeviceFileSystemTreeNode = LocalFileSystemTree.GetFileStructureTree(),
                                                  Log = UIAppSupport.DelegateAllUiGetMessages?.Invoke()
                                              });
                         }
                         catch (Exception e)
                         {
                             failure?.Invoke(e);
                         }
                     });
        }
    }
}
