/*
 * Pairs a link-button label with the command and parameter it invokes. All three are set by the
 * constructor and remain publicly writable afterwards.
 */
namespace JaldeMex.Omega.UI.Commissioning
{
    using System;
    using System.Windows.Input;

    public class MessageAction
    {
        public string LinkButtonLabel { get; set; }
        public ICommand Command { get; set; }
        public Object CommandParameter { get; set; }
        public MessageAction(string linkButtonLabel, ICommand command, Object commandParameter)
        {
            this.LinkButtonLabel = linkButtonLabel;
            this.Command = command;
            this.CommandParameter = commandParameter;
        }
    }
}
