/*
 * Empty base type that message payload classes such as AsyncDataDownloadContract derive from.
 */
namespace LannoVex.Extensions.Contracts.Base
{
    public class BaseSubContract
    {
    }
}
