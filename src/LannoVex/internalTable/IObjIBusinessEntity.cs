/*
 * Entity contract for a named object with an integer type and version.
 */
using System;

namespace LannoVex.internalTable
{
    internal interface IObjIBusinessEntity 
    {
        int Type { get; set; }
        string ObjectName { get; set; }
        int Version { get; set; }
    }
}
