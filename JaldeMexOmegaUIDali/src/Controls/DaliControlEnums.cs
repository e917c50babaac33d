namespace JaldeMex.Omega.UI.Dali.Controls
{
    // The state of the DALI device
    public enum DaliDeviceState
    {
        /// <summary>
        /// A group reports only Unknown, the four pending values and Blinking.
        /// </summary>
        Unknown,
        On,
        OnPending,
        Off,
        OffPending,
        Blinking,
        BlinkingStartPending,
        BlinkingStopPending,
        Loading,
        Saving,
        LampFailure,
        ECGFailure,
        ConverterFailure,
        LifetimeExceeded
    }

    // The power state of the DALI device
    public enum DaliDevicePowerState
    {
        None,
        On,
        Off
    }

    // The blinking state of the DALI device
    public enum DaliDeviceBlinkingState
    {
        /// <summary>
        /// None is the default value and differs from Off, which start-blinking checks require.
        /// </summary>
        None,
        On,
        Off
    }

    // The pending state of the DALI device
    public enum DaliDevicePendingState
    {
        /// <summary>
        /// None is the default and means no request is outstanding.
        /// </summary>
        None,
        PoweringOff,
        PoweringOn,
        StartingBlinking,
        StoppingBlinking
    }

    // Failure state enum
    public enum DaliDeviceFailureState
    {
        None,
        LampFailure,
        ECGFailure,
        ConverterFailure,
        LifetimeExceeded
    }
}
