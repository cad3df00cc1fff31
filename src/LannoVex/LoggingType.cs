/*
 * Log categories grouped in numeric blocks: general at 0, script engine from 10000 and 100000,
 * SQLite at 200000, sockets at 300000 and package management from 400000. A member without an
 * explicit value takes the previous value plus one.
 */
using System;

namespace LannoVex
{
    /// <summary>
    /// Provides the Logging types.
    /// </summary>
    public enum LoggingType
    {
        /// <summary>
        /// General purpose and　framework console logging
        /// </summary>
        General,

        ScriptEngineAddOSInterface = 10000,

        ScriptEngineConfirmEntryPoint = 100000,

        /// <summary>
        /// Takes 100001.
        /// </summary>
        ScriptEngineStringMenuEntryPoint,

        ScriptEngineFunctionEntryPoint = 100100,

        /// <summary>
        /// Final phase completing the  ScriptEngineFunctionEntryPoint
        /// </summary>
        ScriptEngineFunctionEntryPoint_CompleteFinished,

        /// <summary>
        /// Exception while ScriptEngineFunctionEntryPoint
        /// </summary>
        ScriptEngineFunctionEntryPoint_Exception,

        /// <summary>
        /// The two members above take 100101 and 100102, so this one is 100103 and the next is
        /// 100104.
        /// </summary>
        ScriptEngineFunctionEntryPoint_SyntaxCheck,

        ScriptEngineRunScript,

        SQLite = 200000,

        Socket_General = 300000,

        /// <summary>
        /// The socket members run from 300001 to 300004.
        /// </summary>
        Socket_MessageReceived,

        Socket_OnError,

        Socket_DataReceived,

        Socket_DataSend,

        Package_Management_General = 400000,

        /// <summary>
        /// Everything from here to OAuth continues from 400001 and ends at 400017; inserting a
        /// member in the middle shifts every later value.
        /// </summary>
        HttpMainTaskProcessor,

        HttpClientGet,

        HttpClientPut,

        HttpGeneral,

        TcpClient,

        BGTimer,

        OnlineFieldRequest,

        UserManagement,

        UserManagementException,

        TaskBackgroundService,

        UpgradeDb,

        FileManager,
		
        ProcessIncomingData,

        TaskManager,

        AsyncDownloadManagement,

        DLService,

        OAuth,
    }
}
