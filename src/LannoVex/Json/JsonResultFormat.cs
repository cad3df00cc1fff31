/*
 * Loads a JSON sync message and saves each row of its dataObj array into the main local database.
 * The data_member name is upgraded for the protocol version and used to look up column types and
 * the table definition. Each row property is converted to a typed value before SaveJsonItem stores
 * the row. The transaction counts are summed and every reported issue is collected into one
 * result. The parsed JObject is emptied in a finally block whether or not parsing succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LannoVex.DL;
using LannoVex.SQLite;
using LannoVex.Value;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LannoVex.Json
{
    /// <summary>
    /// Result of one message: the resolved data member, the summed SQLite transaction count and the
    /// issues reported by SaveJsonItem.
    /// </summary>
    class JsonResultFormatResult
    {
        public JsonResultFormatResult()
        {
        }

        public string DataMemberName { get; set; }
        public int FinalSqlLiteTransactionCount { get; set; }
        public List<SaveJSONItemsIssue> JsonItemIssues { get; set; }
    }

    class JsonResultFormat
    {
        public static JsonResultFormatResult ParseJsonDataMessage(ref StringBuilder cDataValue,
            int dataProtocolVersion)
        {
            JObject o = null;
            try
            {
                JsonResultFormatResult result = new JsonResultFormatResult() {JsonItemIssues = new List<SaveJSONItemsIssue>(), FinalSqlLiteTransactionCount = 0};
                
                using (System.IO.StringReader sr = new System.IO.StringReader(cDataValue.ToString()))
                {
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        // JObject.Load reads only the first object. The empty loop drains the rest
                        // of the input, so any non-whitespace text after that object makes the
                        // reader throw.
                        o = JObject.Load(reader);
                        while (reader.Read())
                        {
                            //Empty loop throughs all tokens
                        }
                    }
                }

                result.DataMemberName =
                    UpgradeDbHelper.FallbackConvertDataMemberForSyncData((string)o["data_member"],
                        dataProtocolVersion);
                Dictionary<string, Type> dataMemberConstructor;
                try
                {
                    // Any lookup failure is rethrown with the data member name, and the original
                    // exception is dropped.
                    dataMemberConstructor = Formater.GetMemberConstructor(result.DataMemberName);
                }
                catch (Exception)
                {
                    throw new Exception("Could not find dataMemberConstructor for :" +
                                        result.DataMemberName);
                }

                var dataDefinition =
                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetTableConstructor(result.DataMemberName);

                // Only the dataObj property is processed, and only when it is a JSON array. Other
                // properties and non-array values are skipped.
                foreach (KeyValuePair<string, JToken> var in o)
                {
                    if (var.Key == @"dataObj")
                    {
                        if (var.Value.GetType() == typeof(JArray))
                        {
                            for (int j = 0; j < var.Value.Count(); j++)
                            {
                                List<JToken> obj2 = var.Value[j].ToList();
                                Dictionary<string, object> rowValues = new Dictionary<string, object>();

                                foreach (var item in obj2.Cast<JProperty>())
                                {
                                    string key = item.Name;
                                    object elementValue = item.Value;
                                    // For a key with no declared column, FirstOrDefault yields a
                                    // default pair whose Value is null. FormatValue then falls
                                    // back to the JSON token's own type.
                                    Type type = dataMemberConstructor.FirstOrDefault(x => x.Key == key).Value;
                                    // FormatValue sets elementValue to null through its ref
                                    // parameter once it finishes.
                                    rowValues.Add(key, Formater.FormatValue(ref elementValue, ref type));
                                }

                                // A fresh issue list is passed for each row, so issues are
                                // collected per row and then appended to the result.
                                List<SaveJSONItemsIssue> transactionLogList =
                                    new List<SaveJSONItemsIssue>();
                                result.FinalSqlLiteTransactionCount +=
                                    LocalDatabaseSwitch.GetInstance(DatabaseType.Main)
                                        .SaveJsonItem(ref rowValues, dataDefinition, ref transactionLogList);
                                
                                if (transactionLogList != null && transactionLogList.Any())
                                {
                                    result.JsonItemIssues.AddRange(transactionLogList);
                                }

                                rowValues.Clear();
                                rowValues = null;
                            }
                        }
                    }
                }

                return result;
            }
            finally
            {
                // Runs even when parsing or saving throws. o is still null if JObject.Load failed,
                // hence the null check.
                o?.RemoveAll();
                o = null;
            }
        }
    }
}
