/*
 * Holds whether an actuator's details are shown; set when created and changeable afterwards.
 */
namespace JaldeMex.Omega.Services.ProjectManagement.UiState
{
    public class ActuatorUiState
    {
        public bool ShowDetails
        {
            get; set;
        }

        public ActuatorUiState(bool showDetails)
        {
            ShowDetails = showDetails;
        }
    }
}
