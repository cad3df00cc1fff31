/*
 * Transfer entity with integer Dicrection, status, linked task entry number and source entry
 * number, plus a file name.
 */
namespace LannoVex.internalTable
{
    internal interface ISysTransTIBusinessEntity 
    {
        int Dicrection { get; set; }
        int LinkedTaskEntryNo { get; set; }
        int SourceEntryNo { get; set; }
        int Status { get; set; }
        string FileName { get; set; }
    }
}
