/*
 * States start at 1, so a default zero value matches no member.
 */
namespace JaldeMex.Omega.UI.Commissioning.Filters
{
    public enum CommissioningStateType
    {
        Unconfigured = 1,
        Localized = 2,
    }
}
