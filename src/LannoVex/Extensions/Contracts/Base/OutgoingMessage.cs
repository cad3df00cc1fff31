/*
 * Wraps a BaseContract in a JsonRoot; a non-null sub-contract is first recorded by its runtime
 * type name and then replaced by its JSON string.
 */
using Newtonsoft.Json;

namespace LannoVex.Extensions.Contracts.Base
{
    public class OutgoingMessage
    {
        public static JsonRoot Process(BaseContract baseContract)
        {
            if (baseContract.SubContract == null)
                return new JsonRoot { BaseContract = baseContract };

            baseContract.SubContractName = baseContract.SubContract.GetType().Name;

            // The BaseContract passed in is changed in place and then wrapped, so the caller's
            // object now holds the JSON string instead of the original sub-contract.
            baseContract.SubContract = JsonConvert.SerializeObject(baseContract.SubContract);

            return new JsonRoot { BaseContract = baseContract };
        }
    }
}
