/*
 * Envelope that holds one sub-contract object and that object's type name.
 */
namespace LannoVex.Extensions.Contracts.Base
{
    public class BaseContract
    {
        public object SubContract { get; set; }
        public string SubContractName { get; set; }
    }
}
