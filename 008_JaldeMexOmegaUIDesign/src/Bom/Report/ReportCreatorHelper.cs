namespace JaldeMex.Omega.UI.Design.Bom.Report
{
	public static class ReportCreatorHelper
	{
	}
}
