/*
 * Entity contract with its own entry number plus two linked entry numbers.
 */
namespace LannoVex.internalTable
{
    internal interface SPTIBusinessEntityBase
    {
        int entryNo { get; set; }
        int linkedEntryNo { get; set; }
        int LinkedDataTaskEntryNo { get; set; }
    }
}
