/*
 * Stores one table row as DataColumn entries keyed by column name and reads or writes them through
 * an indexer taking a TableMapping.Column. Non-blob reads return the stored content, passed
 * through TableHelperCls.FormatValue when special-format access is asked for. Writes with that
 * access format the value the other way; other writes go through ProcessValue. A blob that arrives
 * as the placeholder byte marker is stored empty and flagged, and its first read fetches it from
 * the local database by the row's key columns and caches it.
 */
using System.Collections.Generic;

using System;
using System.Linq;

using LannoVex.DL;

namespace LannoVex.SQLite
{


    //HELPER FOR DYNAMICAL VALUE WROTE FROM TABLE MAPPING
    internal class DataRow
    {
        /// <summary>
        /// Keyed by the real column Name, not the virtual name; the indexer and ProcessValue both
        /// use column.Name.
        /// </summary>
        private readonly Dictionary<string, DataColumn> _data = new Dictionary<string, DataColumn>();

        /// <summary>
        /// The table name and database target are used only to build and run the deferred blob
        /// query.
        /// </summary>
        private readonly string _tableTechnicalName;
        private readonly DatabaseType _databaseTarget;

        /// <summary>
        /// ToList makes a snapshot, so columns written later do not appear in a list already
        /// returned.
        /// </summary>
        public IEnumerable<string> DataColumns => _data.Select(x => x.Key).ToList();


        /// <summary>
        /// True once a column keyed "rowid" is set; the default dictionary comparer makes this
        /// lookup case-sensitive.
        /// </summary>
        public bool HastRowId => _data != null && _data.ContainsKey("rowid");

        public bool ExistColumnName(string columnName)
        {
            return _data != null && _data.ContainsKey(columnName);
        }



        public DataRow(DatabaseType databaseTarget, string tableTechnicalName)
        {
            _databaseTarget = databaseTarget;
            _tableTechnicalName = tableTechnicalName;
        }
        /// <summary>
        /// Fills this row with new DataColumn objects copied from the other row, so changing flags
        /// here leaves the source alone; each Content reference is assigned as is, not cloned.
        /// </summary>
        public DataRow(DatabaseType databaseTarget, string tableTechnicalName, DataRow dataRow)
        {
            _databaseTarget = databaseTarget;
            _tableTechnicalName = tableTechnicalName;
            _data = dataRow.GetRowForXRec();
        }

        private Dictionary<string, DataColumn> GetRowForXRec()
        {
            var ret = new Dictionary<string, DataColumn>();
            foreach (var r in _data)
            {
                ret.Add(r.Key, new DataColumn
                {
                    Name = r.Value.Name,
                    IsPk = r.Value.IsPk,
                    Content = r.Value.Content,
                    BlobEmptyFilledFromSelect = r.Value.BlobEmptyFilledFromSelect

                });
            }

            return ret;
        }



        /// <summary>
        /// Throws when the column was never set; otherwise reports whether its blob is still the
        /// unfetched placeholder.
        /// </summary>
        public bool CheckBlobValueIsEmptyFilledFromSelect(TableMapping.Column column)
        {
            if (!_data.ContainsKey(column.Name))
                throw new Exception("could not find data for column " + column.VirtualColumnName);

            return _data[column.Name].BlobEmptyFilledFromSelect;
        }

        /// <summary>
        /// access selects formatting: VirtualColumnAccess.DataSpecialFormatValue routes through
        /// FormatValue, and any other value uses the stored content unchanged.
        /// </summary>
        public object this[TableMapping.Column column, int access = 0]
        {
            get
            {
                // A missing column raises an error instead of returning null, and the message
                // names the virtual column.
                if (!_data.ContainsKey(column.Name))
                    throw new Exception("could not find data for column " + column.VirtualColumnName);

                var dataColumn = _data[column.Name];

                if (column.VirtualColumnType != (int)FieldType.Blob)
                {
                    var retValue = dataColumn.Content;

                    return access == (int)VirtualColumnAccess.DataSpecialFormatValue
                        ? LannoVex.THC.TableHelperCls.FormatValue(column.VirtualColumnType, ref retValue, true)
                        : retValue;
                }

                // Blobs that were not placeholders come back as stored; special-format access
                // never applies to blobs.
                if (!dataColumn.BlobEmptyFilledFromSelect)
                    return dataColumn.Content;

                // Builds the WHERE clause from every key column, so keys No and Code give "No"=?
                // AND "Code"=?, with values taken from the same dictionary in the same order.
                var dataRowId = _data.Where(x => x.Value.IsPk).ToDictionary(x => x.Value.Name, x => x.Value);
                var whereClause = (dataRowId).Keys.Select(x => "\"" + x + "\"=?").ToArray();

                var values = dataRowId.Select(x => x.Value.Content).ToArray();

                var query = "select \"" + column.Name + "\" from \"" + _tableTechnicalName + "\" WHERE " +
                               string.Join(" AND ", whereClause);

                // Runs the query against the database chosen by the row's target and takes back
                // the blob content.
                var result = LocalDatabaseSwitch.GetInstance(_databaseTarget)
                             .GetBlobValue(ref query, ref values);

                Array.Clear(values, 0, values.Length);

                // Caching the fetched blob and clearing the flag lets later reads return it
                // without another query.
                dataColumn.BlobEmptyFilledFromSelect = false;

                dataColumn.Content = result;

                return dataColumn.Content;

            }
            set
            {
                // Setting replaces the whole DataColumn, so a pending blob fetch flag is reset by
                // the new value.
                _data[column.Name] = access == (int)VirtualColumnAccess.DataSpecialFormatValue
                    ? new DataColumn
                    {
                        Name = column.Name,
                        IsPk = column.IsPk,
                        Content = THC.TableHelperCls.FormatValue(column.VirtualColumnType, ref value, false),
                        BlobEmptyFilledFromSelect = false
                    }
                    : ProcessValue(column, ref value);
            }
        }

        /// <summary>
        /// Only a byte[] on a blob column equal to
        /// TableHelperCls.BlobColumnByteArrayEmptyFilledIdentifier is turned into an empty array
        /// flagged for fetching on first read; any other value is stored as given.
        /// </summary>
        private static DataColumn ProcessValue(TableMapping.Column column, ref object val)
        {
            var blobEmptyFilledFromSelect = false;

            if (column.VirtualColumnType == (int)FieldType.Blob && val is byte[])
            {
                // Length is compared first, so SequenceEqual runs only on arrays of the same size.
                if (((byte[])val).Length == THC.TableHelperCls.BlobColumnByteArrayEmptyFilledIdentifier.Length
                  && ((byte[])val).SequenceEqual(THC.TableHelperCls.BlobColumnByteArrayEmptyFilledIdentifier))
                {
                    // val is passed by ref, so the setter's value also becomes the empty array.
                    val = new byte[0];
                    blobEmptyFilledFromSelect = true;
                }
            }

            return new DataColumn
            {
                Name = column.Name,
                IsPk = column.IsPk,
                Content = val,
                BlobEmptyFilledFromSelect = blobEmptyFilledFromSelect
            };
        }
    }
}
