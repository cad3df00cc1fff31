/*
 * Describes one filter on a column with virtual and real names, an operator, a value and the
 * original filter values. It serializes itself through ISerializable, writing and reading all
 * seven properties under fixed keys.
 */
using System;
using System.Runtime.Serialization;

namespace LannoVex.SQLite
{
    [Serializable]
    public class filterObject : ISerializable
    {
        public string columnVirtualName { get; set; }
        public string columnRealName { get; set; }
        public string SQLiteOperator { get; set; }
        public object Value { get; set; }
        public bool includeCompleteStatement { get; set; }

        public object[] orgFilterValues { get; set; }
        public bool orgFilterSettedBySETRANGE { get; set; }


        /// <summary>
        /// Creates an empty filter for ordinary use; the other constructor is the one formatters
        /// call when deserializing.
        /// </summary>
        public filterObject()
        {

        }

        /// <summary>
        /// Reads each entry under the same key GetObjectData writes. Renaming a key on one side
        /// only makes GetValue throw a SerializationException.
        /// </summary>
        public filterObject(SerializationInfo info, StreamingContext ctxt)
        {
            columnVirtualName = (string)info.GetValue("columnVirtualName", typeof(string));
            columnRealName = (string)info.GetValue("columnRealName", typeof(string));
            SQLiteOperator = (string)info.GetValue("SQLiteOperator", typeof(string));
            // Value and orgFilterValues pass through as object, so whatever they contain must
            // itself be serializable by the formatter in use.
            Value = info.GetValue("Value", typeof(object));
            includeCompleteStatement = (bool)info.GetValue("includeCompleteStatement", typeof(bool));
            
            orgFilterValues = (object[])info.GetValue("orgFilterValues", typeof(object[]));
            orgFilterSettedBySETRANGE = (bool)info.GetValue("orgFilterSettedBySETRANGE", typeof(bool));
        }

        /// <summary>
        /// Writes all seven properties; these key strings must stay in step with the deserializing
        /// constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("columnVirtualName", columnVirtualName);
            info.AddValue("columnRealName", columnRealName);
            info.AddValue("SQLiteOperator", SQLiteOperator);
            info.AddValue("Value", Value);
            info.AddValue("includeCompleteStatement", includeCompleteStatement);

            info.AddValue("orgFilterValues", orgFilterValues);
            info.AddValue("orgFilterSettedBySETRANGE", orgFilterSettedBySETRANGE);

        }
    }
}
