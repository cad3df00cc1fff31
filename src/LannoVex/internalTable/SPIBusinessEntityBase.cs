/*
 * Base contract for entities with an integer entry number and status.
 */
namespace LannoVex.internalTable
{
    internal interface SPIBusinessEntityBase
    {
        int EntryNo { get; set; }
        int Status { get; set; }
    }
}
