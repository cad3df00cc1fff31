namespace LannoVex.SQLite
{
    /// <summary>
    /// Column type numbers as the server sends them (TableHelperCls.NavDataTypes).
    /// </summary>
    internal static class OptionDateTimeType
    {
        public const int Time = 5;
        public const int Blob = 9;
        public const int Option = 13;
        public const int DateTime = 17;
    }

    /// <summary>
    /// Virtual column types. Rich text, pictures (JPG) and blobs once stored as strings are all
    /// server Blob columns (9).
    /// </summary>
    internal static class VirtualColumnType
    {
        public const int RichText = 9;
        public const int BlobString = 9;
        public const int JPG = 9;
        public const int DateTime = 17;
    }

    internal static class FieldType
    {
        public const int Blob = 9;
    }

    /// <summary>
    /// Language IDs of the captions (Windows LCID).
    /// </summary>
    internal static class WebLanguage
    {
        public const int US = 1033;
    }

    /// <summary>
    /// Second index of DataRow[column, access]: the raw database value or the value formatted by
    /// TableHelperCls.FormatValue.
    /// </summary>
    internal static class VirtualColumnAccess
    {
        public const int DbValue = 0;
        public const int DataSpecialFormatValue = 1;
    }

    /// <summary>
    /// Values of the "pkt" column: a row created on the device and not yet confirmed by the server
    /// has OnInsert; rows from the server have 0.
    /// </summary>
    internal static class TriggerType
    {
        public const int OnInsert = 1;
    }

    /// <summary>
    /// CurrentObj.Typ of a named script variable (a "local name=value" line of the script).
    /// </summary>
    internal static class CurrentObjValueTypes
    {
        public const int String = 1;
    }

    /// <summary>
    /// SysObject.Type
    /// </summary>
    internal static class DB_ObjectType
    {
        public const int TABLE = 0;
    }

    /// <summary>
    /// "todo" attribute of a received table definition.
    /// </summary>
    internal static class SYS_OBJECT_TODO
    {
        public const int DELETE = 2;
    }

    /// <summary>
    /// SysObject.Version: received definitions come with version 1 and are set to 0 once their
    /// tables are created.
    /// </summary>
    internal static class SysObjectVersion
    {
        public const int Installed = 0;
        public const int New = 1;
    }
}
