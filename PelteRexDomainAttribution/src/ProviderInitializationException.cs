/*
 * Signals that a provider could not start and carries a short error type string; a null or blank
 * type becomes "Configuration".
 */
using System;

namespace PelteRex.Domain.Attribution
{
    public sealed class ProviderInitializationException : Exception
    {
        public string ErrorType { get; private set; }

        public ProviderInitializationException(string errorType, string message) : base(message)
        {
            ErrorType = string.IsNullOrWhiteSpace(errorType) ? "Configuration" : errorType;
        }

        /// <summary>
        /// Same defaulting as the other constructor, and it also keeps the underlying exception as
        /// InnerException.
        /// </summary>
        public ProviderInitializationException(string errorType, string message, Exception inner) : base(message, inner)
        {
            ErrorType = string.IsNullOrWhiteSpace(errorType) ? "Configuration" : errorType;
        }
    }
}
