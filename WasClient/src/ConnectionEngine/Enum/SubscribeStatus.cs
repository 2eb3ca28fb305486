/*
 * Two states a symbol subscription can be in.
 */
namespace WasClient.ConnectionEngine.Enum
{
    internal enum SubscribeStatus
    {
        NeedAssetProp,
        Subscribed
    }
}
