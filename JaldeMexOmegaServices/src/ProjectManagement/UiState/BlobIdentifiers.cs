/*
 * Builds the string keys under which UI state is stored as blobs. Actuator and floor state get one
 * key per id, made by putting the id into a format string. Each other kind of state has a single
 * fixed key.
 */
namespace JaldeMex.Omega.Services.ProjectManagement.UiState
{
    public class BlobIdentifiers
    {
        /// <summary>
        /// "{0}" is replaced by the id, so actuator 7 gets the key "ActuatorsUiState_7" and floor 7
        /// gets "FloorsUiState_7"; they differ only by prefix.
        /// </summary>
        private const string ActuatorsUiStateBlobKey = "ActuatorsUiState_{0}";
        private const string FloorsUiStateBlobKey = "FloorsUiState_{0}";

        private const string ValidationIdentifyDevBlobKey = "ValidationIdentifyDev";
        private const string ValidationScanLineBlobKey = "ValidationScanLine";
        private const string ValidationScanBusBlobKey = "ValidationScanBus";
        private const string ValidationSelectedToolBlobKey = "ValidationSelectedTool";

        private const string LinkfilterKey = "linkFilterId";

        private const string UserInterfacesBlobKey = "UserInterfaces";

        /// <summary>
        /// Different actuators get different keys, so each actuator keeps its own state; the same
        /// id always gives the same key.
        /// </summary>
        public static string GetActuatorsUiStateBlobId(int actuatorId)
        {
            return string.Format(ActuatorsUiStateBlobKey, actuatorId);
        }

        public static string GetFloorsUiStateBlobId(int floorId)
        {
            return string.Format(FloorsUiStateBlobKey, floorId);
        }

        /// <summary>
        /// These getters return fixed keys, so there is one stored blob for each kind of state,
        /// whatever the floor or actuator.
        /// </summary>
        public static string GetValidationIdentifyDevBlobId()
        {
            return ValidationIdentifyDevBlobKey;
        }

        public static string GetValidationScanLineBlobId()
        {
            return ValidationScanLineBlobKey;
        }

        public static string GetValidationScanBusBlobId()
        {
            return ValidationScanBusBlobKey;
        }

        public static string GetValidationSelectedToolBlobId()
        {
            return ValidationSelectedToolBlobKey;
        }

        public static string GetLinkFilterBlobId()
        {
            return LinkfilterKey;
        }

        public static string GetUserInterfacesBlobId()
        {
            return UserInterfacesBlobKey;
        }
    }
}
