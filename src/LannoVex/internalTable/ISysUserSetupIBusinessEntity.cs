/*
 * Entity contract with a single settable string ID.
 */
namespace LannoVex.internalTable
{
    internal interface ISysUserSetupIBusinessEntity 
    {
        string ID { get; set; }
    }
}
