/*
 * Pairs an error category with a flag that says whether it is critical. The checking manager keeps
 * one shared instance per category and attaches it to each reported item.
 */
namespace JaldeMex.Omega.Services.Commissioning
{
    public class DesignAndPanelError
    {
        public enum DesignAndPanelErrorType { UnlinkedLoad, UnlinkedDevice, UnconnectedLoad, IncompatibleLink, IncompleteLink, ValueOutOfRange }

        public DesignAndPanelErrorType ErrorType { get; set; }

        public bool Critical { get; set; }

        public DesignAndPanelError(DesignAndPanelErrorType errorType, bool critical)
        {
            this.ErrorType = errorType;
            this.Critical = critical;
        }
    }
}
