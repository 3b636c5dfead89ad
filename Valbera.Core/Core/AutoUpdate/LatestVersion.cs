using System;

namespace Valbera.Core.AutoUpdate
{
    /// <summary>The newest version on the update server and where its installer is.</summary>
    public class LatestVersion
    {
        /// <summary>Null when the server could not be asked.</summary>
        public Version Version { get; set; }
        public string Url { get; set; }
    }

    /// <summary>The most significant part (A.B.C.D) in which the server's version is newer; None when it is not newer.</summary>
    public enum EnmMajorPartUpdated
    {
        None,
        A,
        B,
        C,
        D
    }
}
