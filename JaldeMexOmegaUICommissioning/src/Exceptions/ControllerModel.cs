/*
 * Declares two exception types: one that carries the controller type involved, and one for
 * password failures with the three usual constructors.
 */
using System;
using JaldeMex.Omega.Services.Controllers;

namespace JaldeMex.Omega.UI.Commissioning.Exceptions
{
    public class ControllerTypeException : Exception
    {
        public EnumControllerType Type { get; set; }
    }
    
    public class PasswordException : Exception
    {
        public PasswordException() { }
        public PasswordException(string message) : base(message) { }
        public PasswordException(string message, Exception inner) : base(message, inner) { }
    }
}
