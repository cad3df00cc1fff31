/*
 * Turns a server table definition into the runtime shape used against SQLite. The constructor
 * copies the definition's settings, wraps each column definition in a Column, and from those
 * derives the insertable columns, the key columns, the online field names and the key lookup SQL.
 * The select and insert builders assemble their text from Columns and PKs, so their placeholders
 * follow those arrays' order and callers must bind values the same way. Column also describes
 * result columns that have no definition, built from only a name, CLR type and length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LannoVex.SQLite
{
    /// <summary>
    /// Runtime mapping of a table created from a server definition (TableObject): technical
    /// column names, virtual names and types, keys, indexes and the prepared key statements.
    /// </summary>
    internal class TableMapping
    {
        public enum ColumnType
        {
            Integer,
            BigInt
        }

        public string Name { get; set; }
        public string OrgName { get; set; }
        public string VirtualTableName { get; set; }
        public string TechnicalCompanySuffix { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays 0 until assigned.
        /// </summary>
        public long TraceTableNameExtension { get; set; }
        public bool DataPerCompany { get; set; }
        public bool IgnoreChanges { get; set; }
        public int RowLimit { get; set; }
        public DatabaseType DatabaseTarget { get; set; }
        public Column[] Columns { get; set; }
        public Column[] InsertColumns { get; set; }
        public Column[] PKs { get; set; }
        public Dictionary<int, IndexObject> Indexes { get; set; }
        public List<CaptionMultiLanguage> CaptionMl { get; set; }
        public object TableTrigger { get; set; }
        public string RowCountByPrimaryKeySql { get; set; }
        public string RowIdByPrimaryKeySql { get; set; }
        public string RowIdColumnName { get; set; }
        public bool AlreadyCheckOnSqLite { get; set; }
        public List<string> OnlineFields { get; set; }

        internal TableMapping(TableObject tableObject)
        {
            Name = tableObject.Name;
            OrgName = tableObject.OrgName;
            VirtualTableName = tableObject.VirtualTableName;
            TechnicalCompanySuffix = tableObject.TechnicalCompanySuffix;
            DataPerCompany = tableObject.DataPerCompany;
            IgnoreChanges = tableObject.IgnoreChanges;
            RowLimit = tableObject.RowLimit;
            DatabaseTarget = tableObject.DatabaseTarget;
            // A missing index or caption collection becomes an empty one, so readers can enumerate
            // without null checks.
            Indexes = tableObject.Indexes ?? new Dictionary<int, IndexObject>();
            CaptionMl = tableObject.CaptionML ?? new List<CaptionMultiLanguage>();
            TableTrigger = tableObject.TableTrigger;
            // Column order is the order in which tableObject.Columns.Values enumerates; every
            // statement built here depends on it.
            Columns = tableObject.Columns.Values.Select(x => new Column(x)).ToArray();
            // Auto-increment columns are left out, so the database supplies their values.
            InsertColumns = Columns.Where(x => !x.IsAutoInc).ToArray();
            // Key columns keep their order from Columns, and key parameters are bound in this
            // order.
            PKs = Columns.Where(x => x.IsPk).ToArray();
            OnlineFields = Columns.Where(x => x.IsOnline).Select(x => x.Name).ToList();
            // A single integer key is an alias of the rowid, so "select rowid" names that column.
            RowIdColumnName = PKs.Length == 1 && PKs[0].SqlType == "integer" ? PKs[0].Name : "rowid";
            // For keys A and B this gives "A" = ? AND "B" = ?, with names quoted and one
            // placeholder per key.
            var pkWhere = string.Join(" AND ", PKs.Select(x => "\"" + x.Name + "\" = ?"));
            RowCountByPrimaryKeySql = "select count(*) from \"" + Name + "\" where " + pkWhere;
            RowIdByPrimaryKeySql = "select rowid from \"" + Name + "\" where " + pkWhere;
        }

        /// <summary>
        /// Column list of a select: rowid first, blob columns replaced by the empty-filled marker
        /// so DataRow loads them only when read.
        /// </summary>
        public string BuildSelectAllColumnsExceptBobColumns()
        {
            // SQLite reads X'..' as a blob literal; Convert.ToHexString supplies the uppercase hex
            // digits of the identifier bytes.
            var marker = "X'" + Convert.ToHexString(THC.TableHelperCls.BlobColumnByteArrayEmptyFilledIdentifier) + "'";
            // The rowid comes first, aliased as "rowid". Each blob column selects the constant
            // marker under its own name instead of its stored bytes; all other columns are
            // selected by quoted name.
            return "rowid AS \"rowid\", " + string.Join(", ", Columns.Select(x => x.VirtualColumnType == FieldType.Blob ? marker + " AS \"" + x.Name + "\"" : "\"" + x.Name + "\""));
        }

        /// <summary>
        /// Select of one row by all key columns (parameters in PKs order).
        /// </summary>
        public string BuildGetStatementExceptBobColumns()
        {
            // Rebuilds the same key filter as the constructor on each call, so one key value is
            // bound per PKs entry.
            return "select " + BuildSelectAllColumnsExceptBobColumns() + " from \"" + Name + "\" where " + string.Join(" AND ", PKs.Select(x => "\"" + x.Name + "\" = ?"));
        }

        /// <summary>
        /// Insert of all columns in Columns order; extra is put after INSERT (e.g. "OR REPLACE").
        /// </summary>
        public SQLiteCommand GetInsertCommand(SQLiteConnection conn, string extra)
        {
            // extra is placed between INSERT and INTO as given. Each entry of Columns gets a
            // quoted name and one ?, so values are bound in Columns order.
            return conn.CreateCommand("INSERT " + extra + " INTO \"" + Name + "\" (" + string.Join(", ", Columns.Select(x => "\"" + x.Name + "\"")) + ") VALUES (" + string.Join(", ", Columns.Select(x => "?")) + ")");
        }

        internal class Column
        {
            public enum ValueType
            {
                Blob = 9
            }

            public string Name { get; set; }
            public string VirtualColumnName { get; set; }
            public int VirtualColumnType { get; set; }
            public Type ColumnType { get; set; }
            public bool IsPk { get; set; }
            public bool IsAutoInc { get; set; }
            public int MaxStringLength { get; set; }
            public string Collation { get; set; }
            public bool IgnoreChanges { get; set; }
            public bool InputWithCapitalLetter { get; set; }
            public object DefaultValue { get; set; }
            public object ColumnTrigger { get; set; }
            public List<CaptionMultiLanguage> CaptionMl { get; set; }
            public List<OptionMLCaption> NavOptionMlCaption { get; set; }
            public bool IsOnline { get; set; }
            public long ExpiresAfterSec { get; set; }

            /// <summary>
            /// A column that is not part of a table definition, e.g. rowid or pkt of a result row.
            /// </summary>
            public Column(string name, int sqliteType, Type clrType, int maxLength)
            {
                Name = name;
                // Columns that have no definition use their technical name as the virtual name.
                // VirtualColumnType stays 0 and IsPk stays false.
                VirtualColumnName = name;
                ColumnType = clrType;
                MaxStringLength = maxLength;
            }

            internal Column(ColumnObject c)
            {
                Name = c.Name;
                VirtualColumnName = c.VirtualColumnName;
                VirtualColumnType = c.VirtualColumnType;
                ColumnType = c.ColumnType;
                IsPk = c.IsPK;
                IsAutoInc = c.IsAutoInc;
                MaxStringLength = c.MaxStringLength;
                Collation = c.Collation;
                IgnoreChanges = c.IgnoreChanges;
                InputWithCapitalLetter = c.InputWithCapitalLetter;
                DefaultValue = c.DefaultValue;
                ColumnTrigger = c.TblFieldTrigger;
                CaptionMl = c.CaptionML ?? new List<CaptionMultiLanguage>();
                NavOptionMlCaption = c.DynNAVOptionML ?? new List<OptionMLCaption>();
                IsOnline = c.IsOnline;
                ExpiresAfterSec = c.ExpiresAfterSec;
            }

            /// <summary>
            /// The SQL type comes from the CLR type and MaxStringLength through
            /// SQLiteConnection.SqlType, so two columns with the same pair get the same type.
            /// </summary>
            internal string SqlType => SQLiteConnection.SqlType(ColumnType, MaxStringLength);

            /// <summary>
            /// Gives the quoted name, then the SQL type, then COLLATE only when Collation is
            /// non-empty. For example, name Id with SQL type integer and no collation gives "Id"
            /// integer.
            /// </summary>
            internal string SqlDecl => "\"" + Name + "\" " + SqlType + (string.IsNullOrEmpty(Collation) ? "" : " COLLATE " + Collation);
        }
    }
}
