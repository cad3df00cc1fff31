/*
 * Turns table definitions stored as XML metadata in SysObject rows into TableObject descriptions
 * (columns, indexes, captions, triggers) and creates the matching local Main and Sync database
 * tables, and also converts column values between their stored and in-memory forms. CreateTables
 * can first refresh the session company list through CompanySetup, because BuildTableConstructors
 * clones every per-company table once per company in that list and prefixes the copy's name with
 * the company suffix. All type-dependent behaviour is keyed by the integer NavDataTypes code read
 * from each column's "type" attribute: FormatXmlDataType picks the storage type, BuildCollation
 * the collation and DefaultValueForDataType the default, and TryToConvertValue and FormatValue
 * convert values in either direction. DeserializeData is a separate entry point that parses an
 * incoming JSON data message and checks its transaction count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LannoVex.DAL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.Json;
using LannoVex.SQLite;
using Debugger = LannoVex.Debugger;
using Newtonsoft.Json.Linq;
using Session = LannoVex.BL.Session;

namespace LannoVex.THC
{
    /// <summary>
    /// Instance methods build and create tables; the static members convert values and can be
    /// called without an instance.
    /// </summary>
    internal class TableHelperCls
    {
        /// <summary>
        /// Type codes as they appear in the metadata XML; the numbers matter because raw ints from
        /// the XML and from column objects are cast straight into this enum and compared against
        /// it.
        /// </summary>
        internal enum NavDataTypes
        {
            TableFilter = 1,
            RecordId = 2,
            Text = 3,
            Date = 4,
            Time = 5,
            DateFormula = 6,
            Decimal = 7,
            Binary = 8,
            Blob = 9,
            Boolean = 10,
            Integer = 11,
            Code = 12,
            Option = 13,
            BigInteger = 14,
            Duration = 15,
            Guid = 16,
            DateTime = 17

        }

        #region blobColumn Variables
        /// <summary>
        /// Marker text whose UTF-8 bytes are held in the next field, so the same marker can be
        /// compared either as a string or as a byte array.
        /// </summary>
        internal const string BlobColumnStringEmptyFilledIdentifier = "#BRARARIA#_#BLOB#_#INIT#";
        internal static readonly byte[] BlobColumnByteArrayEmptyFilledIdentifier = Encoding.UTF8.GetBytes(BlobColumnStringEmptyFilledIdentifier);
        /// <summary>
        /// Static, so a single value is shared by every caller in the process; it starts as false.
        /// </summary>
        internal static Boolean BlobColumnHandlingIsActivated = false;
        #endregion

        /// <summary>
        /// Parses the JSON message, then requires the parser's FinalSqlLiteTransactionCount to
        /// equal expectationCount. Every failure leaves as an exception that names the data member
        /// when it can be found, and any per-item issues the parser collected are logged in the
        /// finally block whether or not an exception was thrown.
        /// </summary>
        public static void DeserializeData(ref StringBuilder cDataValue, int expectationCount, int dataProtocolVersion)
        {

            string dataMember = "";
            JsonResultFormatResult result = null;

            try
            {
                // The builder is passed by ref, so the parser may replace the caller's
                // StringBuilder.
                result = JsonResultFormat.ParseJsonDataMessage(ref cDataValue, dataProtocolVersion);
                dataMember = result.DataMemberName;
                // This throw is caught by the catch below; because dataMember is already set by
                // then, it comes out wrapped with the data member name.
                if (expectationCount != result.FinalSqlLiteTransactionCount)
                {
                    //Important: this will cause a critical error and the app will be closed! Don't do this lightly!
                    throw new Exception("DeserializeData -> expectation Count is not equal to current Count for Name:" + dataMember);
                }
            }
            catch (Exception ex)
            {

                // If parsing failed before DataMemberName could be read, the name is taken from
                // the raw text before the first "dataObj" (case-insensitive). Example:
                // {"data_member":"Item","dataObj":... gives the prefix {"data_member":"Item","
                // and, after the prefix, commas and quotes are removed, "Item". Without "dataObj"
                // the name stays empty.
                if (string.IsNullOrEmpty(dataMember))
                {
                    dataMember =  cDataValue.ToString().IndexOf("dataObj", StringComparison.OrdinalIgnoreCase) != -1 ? cDataValue.ToString().Substring(0, cDataValue.ToString().IndexOf("dataObj", StringComparison.OrdinalIgnoreCase)).Replace("{\"data_member\":\"", "").Replace(",", "").Replace("\"", "") : "";                    
                }

                // With a known name, a new exception carries the name plus the original message;
                // otherwise the bare throw rethrows the original exception with its stack trace.
                if (!string.IsNullOrEmpty(dataMember))
                {                    
                    throw new Exception("DeserializeData JSONDataMessage: data_member = " + dataMember + ": Exception:" + ex.Message);
                }                
                else
                {
                    throw;
                }
            }
            finally
            {
                //Issue output:
                if (result?.JsonItemIssues != null && result.JsonItemIssues.Any())
                {
                    // Logging errors are swallowed here so they cannot replace an exception that
                    // is already leaving the method.
                    try
                    {
                        foreach (var jsonItemIssue in result.JsonItemIssues)
                        {
                            // Primary key values are joined as column:value pairs, for example
                            // "No:1000,Line:2".
                            Debugger.WriteLine(LoggingType.ProcessIncomingData, $"{jsonItemIssue.DataMember}, RowToDo:{jsonItemIssue.RowToDo}, Issue:{jsonItemIssue.Issue}, PKValues: {string.Join(",", jsonItemIssue.PKValues.Select(x => $"{x.columnName}:{x.Value}"))}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.WriteLine("TableHelperCls->DeserializeData, exception:" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Session.CompanyList from the companies JSON of the first SysUserSetup row and
        /// throws if that value is missing or empty. The JSON must be an object whose "obj" array
        /// holds items with "company" and "tname". Example:
        /// {"obj":[{"company":"Demo","tname":"D1_"}]} yields one entry with VirtualName "Demo" and
        /// TechnicalCompanySuffix "D1_".
        /// </summary>
        private static void CompanySetup()
        {
            var sysUserSetup =
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                    .GetItemsSysUserSetup<SysUserSetup>();

            var userSetup = sysUserSetup.FirstOrDefault()?.companies;
            if (string.IsNullOrEmpty(userSetup))
            {
                throw new Exception("No companies are given");
            }


            JObject compObjectResult = JObject.Parse(userSetup);
            // An existing list is cleared and refilled rather than replaced, so any code holding a
            // reference to it sees the new contents.
            if (Session.GetInstance().CompanyList == null)
            {
                Session.GetInstance().CompanyList = new List<BL.LoginMainProcess.SingleCompany>();
            }
            Session.GetInstance().CompanyList.Clear();

            foreach (JToken singleCompany in compObjectResult["obj"])
            {
                // A missing "company" or "tname" key makes the indexer return null, and ToString
                // on it throws.
                Session.GetInstance().CompanyList.Add(new BL.LoginMainProcess.SingleCompany() { VirtualName = singleCompany["company"].ToString(), TechnicalCompanySuffix = singleCompany["tname"].ToString() });
            }

        }


        /// <summary>
        /// Select is lazy, so GetAppObjectInDb runs for each helper only while
        /// BuildTableConstructors enumerates the sequence.
        /// </summary>
        internal IEnumerable<TableObject> CreateTableConstructors(IEnumerable<SysObjectHelper> newObjects)
        {
            var tblObjects = newObjects.Select(AppObjectParser.GetAppObjectInDb);
            return BuildTableConstructors(tblObjects);
        }

        /// <summary>
        /// Each SysObject's MetaData bytes are read as UTF-8 XML and turned into one TableObject,
        /// or into one copy per company when the table is flagged DataPerCompany. The result is an
        /// eager list.
        /// </summary>
        private IEnumerable<TableObject> BuildTableConstructors(IEnumerable<SysObject> tblObjects)
        {

            var tableObjectResults = new List<TableObject>();
            foreach (var tblObject in tblObjects)
            {
                var element = XElement.Parse(Encoding.UTF8.GetString(tblObject.MetaData));
                var tableObjectResult = CreateTableConstructor(element);
                //when ist DataPerCompany, we need to add them several times to create also the table for each comapny
                if (tableObjectResult.DataPerCompany)
                {
                    // A null company list throws; an empty list silently produces no tables for
                    // that object.
                    if (Session.GetInstance().CompanyList == null)
                        throw new Exception("Object: " + tblObject.ObjectName + " was dec. as Data per Company but you have no companies available");

                    foreach (var comp in Session.GetInstance().CompanyList)
                    {
                        // Each company gets its own clone, whose Name is prefixed with the suffix
                        // (suffix "D1_" and name "Item" give "D1_Item"). VirtualTableName is not
                        // changed, so the log line shows the unprefixed virtual name.
                        var realCopy = (TableObject)tableObjectResult.Clone();
                        realCopy.Name = comp.TechnicalCompanySuffix + realCopy.Name;
                        realCopy.TechnicalCompanySuffix = comp.TechnicalCompanySuffix;
                        // Index names are rebuilt with the same prefix so that each company copy
                        // gets distinct index names. If two indexes end up with the same prefixed
                        // name, only the first is kept under its original key.
                        Dictionary<int, IndexObject> newIndex = new Dictionary<int, IndexObject>();
                        foreach (var index in realCopy.Indexes)
                        {
                            if (newIndex.All(x => x.Value.Name != comp.TechnicalCompanySuffix + index.Value.Name))
                                newIndex.Add(index.Key, new IndexObject() { Name = comp.TechnicalCompanySuffix + index.Value.Name, IsUnique = index.Value.IsUnique, ColumnNames = index.Value.ColumnNames });
                        }
                        realCopy.Indexes = newIndex;
                        Debugger.WriteLine(LoggingType.SQLite, $"Add Table Table:{realCopy.VirtualTableName}");
                        tableObjectResults.Add(realCopy);
                    }
                }
                else
                {
                    Debugger.WriteLine(LoggingType.SQLite, $"Add Table Table:{tableObjectResult.VirtualTableName}");
                    tableObjectResults.Add(tableObjectResult);
                }
            }
            return tableObjectResults;
        }

        /// <summary>
        /// this should be called either first/initial or after a successful file synchronization
        /// </summary>
        /// <param name="isLocalInit">when it is not a local ini, we need to check the companies</param>
        public void CreateTables(Boolean isLocalInit = true)
        {
            // Only a non-local init reloads companies from the stored user setup; a local init
            // uses whatever list Session already holds, which BuildTableConstructors needs for
            // per-company tables.
            if (!isLocalInit)
                CompanySetup();

            // Built from every SysObject row in the Main database; ToArray makes the parsing and
            // cloning run only once, even though the result is filtered several times below.
            var tableObjects = BuildTableConstructors(LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetItems<SysObject>()).ToArray();
            if (tableObjects.Any())
            {
                // Tables are routed by DatabaseTarget; the Sync database is only touched when at
                // least one table targets it, and tables with any other target are not created
                // here.
                LocalDatabaseSwitch.GetInstance(DatabaseType.Main).CreateDbTables(tableObjects.Where(x => x.DatabaseTarget == DatabaseType.Main));
                if (tableObjects.Any(x => x.DatabaseTarget == DatabaseType.Sync))
                {
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Sync).CreateDbTables(tableObjects.Where(x => x.DatabaseTarget == DatabaseType.Sync));
                }
            }

            // Forces a full garbage collection after all tables have been created.
            GC.Collect();
        }

        /// <summary>
        /// When needEncoding is set, the value is treated as Base64 of UTF-8 text, so "SXRlbQ=="
        /// becomes "Item". A null or empty value is returned unchanged, and any decode failure is
        /// rethrown with the offending value in the message.
        /// </summary>
        private static string DecodeValue(string value, Boolean needEncoding)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return value;
                }


                return needEncoding ? Encoding.UTF8.GetString(Convert.FromBase64String(value)) : value;
            }
            catch (Exception)
            {
                throw new System.Exception("cannot Encode Base64 from value:" + value);
            }
        }

        /// <summary>
        /// Builds one TableObject from a table XML element. The name, dataPerCompany and version
        /// attributes are read with explicit casts, so missing dataPerCompany or version throws;
        /// rowLimit defaults to 10 and ignoreChanges to false. Columns, indexes and triggers are
        /// filled in afterwards.
        /// </summary>
        private TableObject CreateTableConstructor(XElement element)
        {

            // The attribute is checked for existence before the int cast, because casting a
            // missing attribute throws. With protocolVersion="2" or none at all, table names,
            // column names and captions are used as they stand; from 3 upward they are
            // Base64-decoded.
            Boolean needToDecodeStringValues = element.Attributes().Any(x => x.Name == "protocolVersion") && (int)element.Attribute("protocolVersion") >= 3;

            var tableObject = new TableObject
            {
                Name = (string)element.Attribute("name"),
                VirtualTableName = DecodeValue((string)element.Attribute("tableName"), needToDecodeStringValues),
                DataPerCompany = (bool)element.Attribute("dataPerCompany"),
                Version = (double)element.Attribute("version"),
                RowLimit = element.Attribute("rowLimit") != null ? (int)element.Attribute("rowLimit") : 10,
                Indexes = new Dictionary<int, IndexObject>(), //original index map
                Columns = new Dictionary<string /*Name in LocalDB*/, ColumnObject>(), //Columns elements
                TableTrigger = new TableTrigger(),
                CaptionML = element.Descendants("tCaptionML").Descendants("L").Select(capMl => new CaptionMultiLanguage
                {
                    languageCode = (string)capMl.Attribute("code"),
                    langID = (int)capMl.Attribute("ID"),
                    caption = DecodeValue(capMl.Value, needToDecodeStringValues)

                }).ToList(),
                IgnoreChanges = element.Attribute("ignoreChanges") != null && (bool)element.Attribute("ignoreChanges")
            };


            // The target database is chosen from the virtual table name. OrgName keeps the
            // unprefixed Name before per-company clones rename it.
            tableObject.DatabaseTarget = TableManagerHelper.GetTableDatabaseTarget(tableObject.VirtualTableName);
            tableObject.OrgName = tableObject.Name;

            if (tableObject.CaptionML == null)
            {
                tableObject.CaptionML = new List<CaptionMultiLanguage>();
            }


            //Build Indexes
            foreach (var indexElement in element.Descendants("Indexes").Descendants("Index"))
            {
                // Each index key is the current count, so keys run 0, 1, 2 in document order.
                tableObject.Indexes.Add(tableObject.Indexes.Count, new IndexObject()
                {
                    Name = (string)indexElement.Attribute("name"),
                    IsUnique = (bool)indexElement.Attribute("isUnique"),
                    ColumnNames = indexElement.Descendants("Column").Select(x => (string)x.Attribute("name")).ToArray()
                });

            }

            // Column keys are the running count formatted with the invariant culture, giving "0",
            // "1", "2" in document order.
            foreach (var columnElement in element.Descendants("Columns").Descendants("Column"))
            {
                try
                {
                    // A column without a name is skipped and does not use up a key number, because
                    // the key is taken from Columns.Count.
                    if (string.IsNullOrEmpty((string)columnElement.Attribute("name")))
                    {
                        continue;
                    }

                    // The "type" attribute is required: the int cast throws when it is missing,
                    // and the catch below turns that into a table-level error. Code columns get
                    // InputWithCapitalLetter, length defaults to 20, expiresAfterSec defaults to
                    // -1, and VirtualColumnName falls back to the name when fieldName is absent.
                    var columnObject = new ColumnObject
                    {
                        Name = (string)columnElement.Attribute("name"),

                        InputWithCapitalLetter = (int)columnElement.Attribute("type") == (int)NavDataTypes.Code,

                        IsPK = columnElement.Attribute("isPK") != null && (bool)columnElement.Attribute("isPK"),

                        MaxStringLength = columnElement.Attribute("length") != null ? (int)columnElement.Attribute("length") : 20,

                        VirtualColumnType = (int)columnElement.Attribute("type"),

                        ColumnType = FormatXmlDataType((int)columnElement.Attribute("type")),

                        Collation = BuildCollation((int)columnElement.Attribute("type")),

                        IgnoreChanges = columnElement.Attribute("ignoreChanges") != null && (bool)columnElement.Attribute("ignoreChanges"),
                        VirtualColumnName = DecodeValue((string)columnElement.Attribute("fieldName") ?? (string)columnElement.Attribute("name"), needToDecodeStringValues),
                        DefaultValue = DefaultValueForDataType((int)columnElement.Attribute("type")),

                        CaptionML = columnElement.Descendants("fCaptionML").Descendants("L").Select(capMl => new CaptionMultiLanguage
                        {
                            languageCode = (string)capMl.Attribute("code"),
                            langID = (int)capMl.Attribute("ID"),
                            caption = DecodeValue(capMl.Value, needToDecodeStringValues),
                        }).ToList(),

                        DynNAVOptionML = columnElement.Descendants("optCaption").Descendants("L").Select(capOptionMl => new OptionMLCaption
                        {
                            langauageCode = (string)capOptionMl.Attribute("code"),
                            langID = (int)capOptionMl.Attribute("ID"),
                            optionMapping = capOptionMl.Descendants("V").Select(optionMap => new OptionValues
                            {
                                intValue = (int)optionMap.Attribute("iV"),
                                caption = DecodeValue(optionMap.Value, needToDecodeStringValues)
                            }).ToList()
                        }).ToList(),


                        IsOnline = columnElement.Attribute("online") != null && (bool)columnElement.Attribute("online"),

                        ExpiresAfterSec = columnElement.Attribute("expiresAfterSec") != null ? (int)columnElement.Attribute("expiresAfterSec") : -1,

                        TblFieldTrigger = new TableFieldTrigger()
                        {
                            OnValidate = columnElement.Descendants("Trigger").Descendants("OnValidate").Where(cv => !cv.IsEmpty).Select(cv => cv.Value).FirstOrDefault()
                        }


                    };

                    // DynNAVOptionML comes from ToList and is a list here, possibly empty; later
                    // code can rely on it not being null.
                    if (columnObject.DynNAVOptionML == null)
                    {
                        columnObject.DynNAVOptionML = new List<OptionMLCaption>();
                    }


                    tableObject.Columns.Add(tableObject.Columns.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), columnObject);
                }
                catch (Exception e)
                {
                    // Any failure while building a single column aborts the whole table, with the
                    // table's OrgName in the message.
                    throw new Exception("CreateTableConstructor -> build ColumnObject for Table:" + tableObject.OrgName + " Exception:" + e.Message);
                }
            }


            // Each trigger is the text of the first non-empty matching element found anywhere
            // below the table element, or null when there is none.
            tableObject.TableTrigger = new TableTrigger
            {
                OnDelete = element.Descendants("Trigger").Descendants("OnDelete").Where(cv => !cv.IsEmpty).Select(cv => cv.Value).FirstOrDefault(),
                OnInsert = element.Descendants("Trigger").Descendants("OnInsert").Where(cv => !cv.IsEmpty).Select(cv => cv.Value).FirstOrDefault(),
                OnModify = element.Descendants("Trigger").Descendants("OnModify").Where(cv => !cv.IsEmpty).Select(cv => cv.Value).FirstOrDefault(),
                OnRename = element.Descendants("Trigger").Descendants("OnRename").Where(cv => !cv.IsEmpty).Select(cv => cv.Value).FirstOrDefault()
            };


            return tableObject;
        }


        /// <summary>
        /// Text-like types (the same group that maps to string in FormatXmlDataType) get NOCASE,
        /// which makes SQLite compare and sort them case-insensitively; every other code, including
        /// unknown ones, gets an empty string.
        /// </summary>
        private string BuildCollation(int attributeValue)
        {
            switch (attributeValue)
            {
                case (int)NavDataTypes.TableFilter:
                case (int)NavDataTypes.RecordId:
                case (int)NavDataTypes.Text:
                case (int)NavDataTypes.DateFormula:
                case (int)NavDataTypes.Code:
                case (int)NavDataTypes.Guid:
                    return "NOCASE";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps a type code to its storage CLR type: Date, Time, DateTime, BigInteger and Duration
        /// are stored as long, Decimal as double, Binary and Blob as byte arrays, and unknown codes
        /// as string.
        /// </summary>
        private static Type FormatXmlDataType(int attributeValue)
        {
            switch ((NavDataTypes)attributeValue)
            {
                case NavDataTypes.TableFilter:
                case NavDataTypes.RecordId:
                case NavDataTypes.Text:
                case NavDataTypes.DateFormula:
                case NavDataTypes.Code:
                case NavDataTypes.Guid:
                    return typeof(string);
                case NavDataTypes.Boolean:
                    return typeof(bool);
                case NavDataTypes.Date:
                case NavDataTypes.Time:
                case NavDataTypes.BigInteger:
                case NavDataTypes.Duration:
                case NavDataTypes.DateTime:
                    return typeof(long);
                case NavDataTypes.Decimal:
                    return typeof(double);
                case NavDataTypes.Binary:
                case NavDataTypes.Blob:
                    return typeof(byte[]);
                case NavDataTypes.Integer:
                case NavDataTypes.Option:
                    return typeof(int);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Supplies the value used when a column has no data: an empty string for text-like types,
        /// DTTicks for date and time types, and an empty array for Binary and Blob; unknown codes
        /// yield null.
        /// </summary>
        private static object DefaultValueForDataType(int attributeValue)
        {
            switch ((NavDataTypes)attributeValue)
            {
                case NavDataTypes.TableFilter:
                case NavDataTypes.RecordId:
                case NavDataTypes.Text:
                case NavDataTypes.DateFormula:
                case NavDataTypes.Code:
                case NavDataTypes.Guid:
                    return "";
                case NavDataTypes.Boolean:
                    return false;
                case NavDataTypes.Date:
                case NavDataTypes.Time:
                case NavDataTypes.DateTime:
                    return DateTimeDefaults.DTTicks;
                case NavDataTypes.Decimal:
                    return 0.0;
                case NavDataTypes.Binary:
                case NavDataTypes.Blob:
                    return new byte[0];
                case NavDataTypes.Integer:
                case NavDataTypes.Option:
                    return 0;
                case NavDataTypes.BigInteger:
                case NavDataTypes.Duration:
                    return 0;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Casts a value to the CLR type of its code. These casts unbox, so val must already hold
        /// exactly that type or an InvalidCastException follows, and a null val throws for Boolean,
        /// Integer, Option, BigInteger, Duration, Date and Time.
        /// </summary>
        internal static object TryToConvertValue(int orgColumnType, object val)
        {
            switch ((NavDataTypes)orgColumnType)
            {
                case NavDataTypes.TableFilter:
                case NavDataTypes.RecordId:
                case NavDataTypes.Text:
                case NavDataTypes.DateFormula:
                case NavDataTypes.Code:
                case NavDataTypes.Guid:
                    return (string)val;
                case NavDataTypes.Boolean:
                    return (bool)val;
                case NavDataTypes.Integer:
                case NavDataTypes.Option:
                    return (int)val;
                case NavDataTypes.BigInteger:
                case NavDataTypes.Duration:
                    return (long)val;
                // A null DateTime becomes a DateTime built from DTTicks rather than staying null.
                case NavDataTypes.DateTime:
                    if (val == null)
                    {
                        return new DateTime(DateTimeDefaults.DTTicks);
                    }

                    return (DateTime)val;
                case NavDataTypes.Date:
                    // Date keeps only the calendar day, so 2020-05-03 14:30 becomes 2020-05-03
                    // 00:00.
                    var intVal = (DateTime)val;
                    return new DateTime(intVal.Year, intVal.Month, intVal.Day);
                case NavDataTypes.Time:
                    var timeDt = (DateTime)val;
                    // Time keeps only the time of day on January 1. Year 1753 or year 1 marks an
                    // empty time and is mapped to NullYear, and any other year to NotNullYear; for
                    // example 1753-01-01 14:30 becomes NullYear-01-01 14:30.
                    return new DateTime(timeDt.Year == 1753 || timeDt.Year == DateTime.MinValue.Year ? DateTimeDefaults.NullYear : DateTimeDefaults.NotNullYear, 1, 1, timeDt.Hour, timeDt.Minute, timeDt.Second, timeDt.Millisecond);
                case NavDataTypes.Decimal:
                    // Commas become dots before the invariant-culture parse, so "12,5" and "12.5"
                    // both give 12.5.
                    return Double.Parse(val.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                case NavDataTypes.Binary:
                    // Binary values are always returned as an empty array, whatever val holds.
                    return new byte[0];
                case NavDataTypes.Blob:
                    return val as byte[];
                default:
                    return val;
            }
        }


        /// <summary>
        /// Finds the column whose Name equals realColumnName and returns null if there is none.
        /// Blob columns return a fixed placeholder text, and Option columns return the option
        /// caption for language 1033; every other type is formatted by FormatValue.
        /// </summary>
        internal static object FormatSysPackageDescriptionValue(BaseTable tbl, String realColumnName, object val, Boolean formatAsGuiOutput)
        {
            var cm = tbl.GetColumns().FirstOrDefault(x => x.Name == realColumnName);
            if (cm == null)
            {
                return null;
            }

            switch (cm.VirtualColumnType)
            {
                case (int)NavDataTypes.Blob:
                    return "Long Text/Picture/File";
                case (int)NavDataTypes.Option:
                    return tbl.GetNavOptionMlCaption(cm.VirtualColumnName, Convert.ToInt32(val), 1033); //get it English;
                default:
                    return FormatValue(cm.VirtualColumnType, ref val, formatAsGuiOutput);
            }
        }

        /// <summary>
        /// Converts in two directions. With formatAsGuiOutput, a stored value (ticks as long,
        /// numbers, text) becomes a display value; without it, an in-memory value becomes its
        /// storage form, with dates going through NAVTicks.
        /// </summary>
        internal static object FormatValue(int orgColumnType, ref object val, Boolean formatAsGuiOutput)
        {
            if (formatAsGuiOutput)
            {
                switch ((NavDataTypes)orgColumnType)
                {
                    case NavDataTypes.TableFilter:
                    case NavDataTypes.RecordId:
                    case NavDataTypes.Text:
                    case NavDataTypes.DateFormula:
                    case NavDataTypes.Code:
                    case NavDataTypes.Guid:
                        return val.ToString();
                    case NavDataTypes.Decimal:
                        return Double.Parse(val.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                    case NavDataTypes.DateTime:
                        // The unboxing cast requires a boxed long, so a boxed int throws here.
                        // Zero ticks mean an empty date and give January 1 of NullYear.
                        if ((long)val == 0L)
                        {
                            return new DateTime(DateTimeDefaults.NullYear, 1, 1);
                        }
                        return new DateTime((long)val);
                    case NavDataTypes.Date:
                        if ((long)val == 0L)
                        {
                            return new DateTime(DateTimeDefaults.NullYear, 1, 1);
                        }

                        var dt = new DateTime((long)val);
                        return new DateTime(dt.Year, dt.Month, dt.Day);
                    case NavDataTypes.Time:
                        if ((long)val == 0L)
                        {
                            return new DateTime(DateTimeDefaults.NullYear, 1, 1);
                        }

                        var timeDt = new DateTime((long)val);
                        // In this direction only year 1753 is treated as an empty time.
                        return new DateTime(timeDt.Year == 1753 ? DateTimeDefaults.NullYear : DateTimeDefaults.NotNullYear, 1, 1, timeDt.Hour, timeDt.Minute, timeDt.Second, timeDt.Millisecond);
                    case NavDataTypes.Binary:
                        return new byte[0];
                    case NavDataTypes.Blob:
                        return val as byte[];
                    case NavDataTypes.Integer:
                    case NavDataTypes.Option:
                        // Integer and Option are parsed from their text form, so any numeric box
                        // or a numeric string works.
                        return int.Parse(val.ToString());
                    case NavDataTypes.Boolean:
                        if (val is bool)
                        {
                            return val;
                        }
                        else
                        {
                            // A string such as "True" or "false" is parsed case-insensitively; any
                            // other text throws FormatException.
                            return bool.Parse(val.ToString());
                        }

                    case NavDataTypes.BigInteger:
                    case NavDataTypes.Duration:
                        if (val is long)
                        {
                            return val;
                        }
                        else
                        {
                            return long.Parse(val.ToString());
                        }
                    default:
                        return val;
                }
            }

            // Storage direction; the cases below turn DateTime values into NAV ticks and handle
            // null inputs.
            switch ((NavDataTypes)orgColumnType)
            {
                case NavDataTypes.DateTime:
                    // The cast to DateTime? accepts either null or a boxed DateTime; null is
                    // stored as DTTicks.
                    var dateTimeValue = (DateTime?)val;
                    return dateTimeValue.HasValue ?
                        DateTimeHelperGlobal.NAVTicks(dateTimeValue.GetValueOrDefault()) :
                        DateTimeDefaults.DTTicks;
                case NavDataTypes.Date:
                    if (val == null)
                    {
                        return DateTimeDefaults.DTTicks;
                    }

                    var intVal = (DateTime)val;
                    return DateTimeHelperGlobal.NAVTicks(new DateTime(intVal.Year, intVal.Month, intVal.Day));
                case NavDataTypes.Time:
                    if (val == null)
                    {
                        return DateTimeDefaults.DTTicks;
                    }
                    else
                    {
                        var timeDt = (DateTime)val;
                        // The same empty-time rule as in TryToConvertValue applies: year 1753 or
                        // year 1 maps to NullYear, so 0001-01-01 09:15 is stored as the ticks of
                        // NullYear-01-01 09:15.
                        return DateTimeHelperGlobal.NAVTicks(new DateTime(timeDt.Year == 1753 || timeDt.Year == DateTime.MinValue.Year ? DateTimeDefaults.NullYear : DateTimeDefaults.NotNullYear, 1, 1, timeDt.Hour, timeDt.Minute, timeDt.Second, timeDt.Millisecond));
                    }

                case NavDataTypes.Decimal:
                    return Double.Parse(val.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                case NavDataTypes.Binary:
                    return new byte[0];
                case NavDataTypes.Blob:
                    // A null Blob is stored as an empty array; a non-array value becomes null
                    // through the as cast.
                    if (val == null)
                    {
                        return new byte[0];
                    }
                    else
                    {
                        return val as byte[];
                    }
                case NavDataTypes.TableFilter:
                case NavDataTypes.RecordId:
                case NavDataTypes.Text:
                case NavDataTypes.DateFormula:
                case NavDataTypes.Integer:
                case NavDataTypes.Code:
                case NavDataTypes.Option:
                case NavDataTypes.BigInteger:
                case NavDataTypes.Duration:
                case NavDataTypes.Guid:
                    // These values pass through unchanged, with no type check.
                    return val;
                case NavDataTypes.Boolean:
                    // A null Boolean is stored as false; a non-bool value must be text that
                    // bool.Parse accepts.
                    if (val == null)
                    {
                        return false;
                    }
                    else
                    {
                        if (val is bool)
                        {
                            return val;
                        }
                        else
                        {
                            return bool.Parse(val.ToString());
                        }
                    }
                default:
                    return val;
            }
        }
    }
}
