/*
 * Building types for a project, with fixed values from 0 to 6.
 */
namespace JaldeMex.Omega.Services.ProjectManagement
{
	public enum ProjectTypeEnum
	{
		Residential = 0,
		Offices = 1,
		Hotel = 2,
		Education = 3,
		HealthCare = 4,
		Retail = 5,
		Other = 6
	}
}
