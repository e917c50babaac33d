namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// PLACEHOLDER added with 003's catalog filters, which take an installation: the core's own
	/// Installation (written in another branch) replaces this file when the branches meet.
	/// </summary>
	public class Installation : Domain
	{
	}
}
