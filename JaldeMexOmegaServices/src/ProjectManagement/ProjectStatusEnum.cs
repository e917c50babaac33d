/*
 * Lifecycle status of a project: draft, ready or commissioned.
 */
namespace JaldeMex.Omega.Services.ProjectManagement
{
	public enum ProjectStatusEnum
	{
		Draft,
		Ready,
		Commissioned
	}
}
