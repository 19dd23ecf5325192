/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace Infrastructure.DaqService.Exceptions
{
    public class LogonException : Exception
    {
        public LogonException(string message) : base(message)
        {
        }
    }
}
