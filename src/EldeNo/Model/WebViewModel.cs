/*
 * Holds data passed to a web view: a named byte payload, and a table kept as a list of rows keyed
 * by column, plus the column descriptions.
 */
using System.Collections.Generic;
using LannoVex;
using LannoVex.SQLite;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System.IO.Compression;

namespace EldeNo.Model
{
    internal class WebViewData
    {
        public string VariableNameJs { get; set; }
        public byte[] Data { get; set; }
    }

    internal class WebViewDataCollection
    {
        /// <summary>
        /// Data is get-only and created in the constructor, so it is never null; callers add rows
        /// to this list rather than replace it.
        /// </summary>
        public List<Dictionary<string, object>> Data { get; }
        public List<WebViewColumn> Columns { get; set; }

        public WebViewDataCollection()
        {
            Data = new List<Dictionary<string, object>>();
            Columns = new List<WebViewColumn>();
        }
    }
}
