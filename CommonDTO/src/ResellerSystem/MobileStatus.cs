/*
 * The two states a reseller's mobile subscription can be in.
 */
namespace ResellerSystem.Contracts.Enums
{
    public enum MobileStatus
    {
        Active,
        Suspended
    }
}
