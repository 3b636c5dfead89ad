namespace JalreTix
{
    public enum JobStates
    {
        /// <summary>
        /// Unknown is negative so it never collides with the sequential processing states.
        /// </summary>
        Unknown = -1,

        Waiting = 0, // The file is waiting to be processed.
        Failed = 1, // The file failed processing for a mysterious reason.
        InProgress = 2, // This file was assigned to a CPU core (is being or is about to be processed)
        Done = 3, // The file has been processed.
        Aborted = 4, // The filr conversion aborted. 
        Skipped = 5, // The file was skipped
        FailedNotOurFault = 6, // The files can't be converted because it has invalid data
        FailedWithFallback = 7, // File failed but we recovered with fallback arguments

        /// <summary>
        /// Saving follows Done numerically but marks the copy step, so ordering by value does not
        /// match processing order.
        /// </summary>
        Saving = 8 // Copying files to final destination
    };
}
