
/*
 * Single-member enum; SubscriptionsHandler is 0 and so also the default value.
 */
namespace EldeNo.Tools
{
    public enum ReferenceType
    {
        SubscriptionsHandler
    }
}
