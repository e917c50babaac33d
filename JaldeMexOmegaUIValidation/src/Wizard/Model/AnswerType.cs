namespace JaldeMex.Omega.UI.Validation.Wizard.Model
{
    /// <summary>
    /// What a wizard step asks of the user (Next, YesNo, Ok, ProgBusTools, Triggered), and the
    /// answers its buttons give (Yes and No for YesNo, Prog and Bus for ProgBusTools).
    /// </summary>
    public enum AnswerType
    {
        Next,
        YesNo,
        Ok,
        ProgBusTools,
        Triggered,
        Yes,
        No,
        Prog,
        Bus
    }
}
