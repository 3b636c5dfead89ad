/*
 * Exception types for refusals from the cloud service. Each takes an optional message and uses its
 * own default text when the message is null, so callers can catch each refusal by its type.
 */
using System;

namespace Valbera.API.Exceptions
{
    /// <summary>The cloud service refused a request: the activation has too few conversion credits.</summary>
    public class InsufficientConversionMinutesException : Exception
    {
        /// <summary>
        /// Passing no message, or null, gives the default text.
        /// </summary>
        public InsufficientConversionMinutesException(string message = null) : base(message ?? "Insufficient conversion credits.") { }
    }

    /// <summary>The cloud service does not accept the activation.</summary>
    public class InvalidActivationException : Exception
    {
        public InvalidActivationException(string message = null) : base(message ?? "The activation is invalid.") { }
    }

    /// <summary>
    /// The three request-limit exceptions differ only in type and default message, which lets a
    /// caller tell the hourly, daily and monthly limits apart.
    /// </summary>
    public class MaxHourlyCloudRequestsExceededException : Exception
    {
        public MaxHourlyCloudRequestsExceededException(string message = null) : base(message ?? "Maximal hourly cloud requests exceeded.") { }
    }

    public class MaxDailyCloudRequestsExceededException : Exception
    {
        public MaxDailyCloudRequestsExceededException(string message = null) : base(message ?? "Maximal daily cloud requests exceeded.") { }
    }

    public class MaxMonthlyCloudRequestsExceededException : Exception
    {
        public MaxMonthlyCloudRequestsExceededException(string message = null) : base(message ?? "Maximal monthly cloud requests exceeded.") { }
    }
}
