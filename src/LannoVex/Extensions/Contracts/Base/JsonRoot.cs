/*
 * Top-level message wrapper that starts with an empty BaseContract, so a new root already has one.
 */
namespace LannoVex.Extensions.Contracts.Base
{
    public class JsonRoot
    {
        public BaseContract BaseContract { get; set; }

        public JsonRoot()
        {
            BaseContract = new BaseContract();
        }
    }
}
