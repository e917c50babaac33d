namespace JaldeMex.Omega.UI.Design.Parameters
{
	public static class ChannelHelper
	{
	}
}
