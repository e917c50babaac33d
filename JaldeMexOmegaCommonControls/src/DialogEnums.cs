namespace JaldeMex.Omega.Common.Controls
{
    /// <summary>
    /// Button sets a ModalDialogWindow can show. Other spellings are aliases of the same value.
    /// </summary>
    public enum DialogButtons
    {
        None,
        NoButtons = None,
        Default = None,
        Ok,
        OK = Ok,
        OkCancel,
        OKCancel = OkCancel,
        YesNo,
        YesNoCancel,
        Close,
        Stop,
        OkDelete
    }

    /// <summary>
    /// Icon shown beside a dialog's text. Only Checked, CriticalNotification,
    /// NonCriticalNotification and SafetyMessage have an image.
    /// </summary>
    public enum DialogIcon
    {
        None,
        NoIcon = None,
        Checked,
        CriticalNotification,
        NonCriticalNotification,
        SafetyMessage,
        Error,
        Info,
        Information = Info,
        Warning,
        Question,
        UserWarning,
        NotOK,
        Close,
        Confirmation
    }

    /// <summary>
    /// What the user answered a dialog with; None when it was closed without a button.
    /// </summary>
    public enum DialogButtonResult
    {
        None,
        Ok,
        OK = Ok,
        Cancel,
        Yes,
        No,
        Close,
        Delete,
        Next
    }
}
