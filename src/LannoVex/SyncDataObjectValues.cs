/*
 * Holds a company, two descriptions, a package value and a group task ID.
 */
namespace LannoVex
{
    public class SyncDataObjectValues
    {
        public string Company { get; set; }

        public string Description { get; set; }

        public string Description2 { get; set; }
        public string PackageValue { get; set; }

        public string GroupTaskId { get; set; }
    }
}
