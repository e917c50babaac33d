/*
 * Options telling whether a gateway is set up new or post-installation.
 */
namespace JaldeMex.Omega.UI.Dali.Knx
{
    public enum DaliGatewayInitializeOptions
    {
        NewInstallation,
        PostInstallation
    }
}
