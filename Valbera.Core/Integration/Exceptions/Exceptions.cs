using System;
using System.IO;

namespace Valbera.Integration.Exceptions
{
    /// <summary>A skill could not read an input file: damaged or in another format.</summary>
    public class CorruptedFileException : Exception
    {
        public CorruptedFileException(FileInfo file = null, string errorText = null, Exception innerException = null)
            : base(errorText ?? $"Couldn't read {file?.FullName ?? "file"}.", innerException)
        {
            File = file;
            ErrorText = errorText;
        }

        public FileInfo File { get; }
        /// <summary>The text shown to the user; null for the default text.</summary>
        public string ErrorText { get; }
    }

    /// <summary>Reading or writing a file was denied.</summary>
    public class NoPermissionException : Exception
    {
        public NoPermissionException(FileInfo file = null, string errorText = null, Exception innerException = null)
            : base(errorText ?? $"Permission to {file?.FullName ?? "file"} was denied.", innerException)
        {
            File = file;
            ErrorText = errorText;
        }

        public FileInfo File { get; }
        public string ErrorText { get; }
    }

    public class DiscFullException : Exception
    {
        public DiscFullException(string errorText = null, Exception innerException = null)
            : base(errorText ?? "There's not enough disk space.", innerException)
        {
            ErrorText = errorText;
        }

        public string ErrorText { get; }
    }

    public class OutOfMemoryException : Exception
    {
        public OutOfMemoryException(string errorText = null, Exception innerException = null)
            : base(errorText ?? "There's not enough available memory.", innerException)
        {
            ErrorText = errorText;
        }

        public string ErrorText { get; }
    }

    /// <summary>The activation's credits do not cover the jobs.</summary>
    public class NotEnoughCreditsException : Exception
    {
        public NotEnoughCreditsException(int creditsRequired, int creditsBalance)
            : base($"Not enough credits: {creditsRequired} required, {creditsBalance} available.")
        {
            CreditsRequired = creditsRequired;
            CreditsBalance = creditsBalance;
        }

        public int CreditsRequired { get; }
        public int CreditsBalance { get; }
    }

    /// <summary>A job of an unlimited skill costs more credits than an unlimited plan allows per job.</summary>
    public class UnlimitedSkillJobCreditLimitException : Exception
    {
        public UnlimitedSkillJobCreditLimitException(string message = null)
            : base(message ?? "The job exceeds the credit limit of unlimited skills.")
        {
        }
    }
}
