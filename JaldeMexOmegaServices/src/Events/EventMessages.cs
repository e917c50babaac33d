namespace JaldeMex.Omega.Services.Events
{
    /// <summary>
    /// The bill of materials' device counts must be counted again.
    /// </summary>
    public class UpdateBomDevicesCountEventMessage
    {
    }

    /// <summary>
    /// The actuator catalog of the panels screen must be read again.
    /// </summary>
    public class UpdateActuatorCatalogEventMessage
    {
    }

    /// <summary>
    /// The list of loads wired to no actuator must be read again.
    /// </summary>
    public class UpdateNotConnectedLoadsEventMessage
    {
    }

    /// <summary>
    /// The third-party devices of the catalog changed.
    /// </summary>
    public class UpdateThirdPartyCatalogEventMessage
    {
    }
}
