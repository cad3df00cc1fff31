/*
 * Describes a column with source, caption, name, type and key flag; JsonIgnore keeps OrgName out
 * of Json.NET output.
 */
using System;
using Newtonsoft.Json;

namespace LannoVex
{
    public class WebViewColumn
    {
        public String Source { get; set; }

        public String Caption { get; set; }

        public String Name { get; set; }

        public int Type { get; set; }

        public bool IsPk { get; set; }

        [JsonIgnore]
        public string OrgName { get; set; }
    }
}
