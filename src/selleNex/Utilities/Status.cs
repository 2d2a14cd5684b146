using System;

namespace selleNex.Utilities
{
    /// <summary>
    /// Plain holder. StatusID is free text rather than an enum.
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Can be: Error, Warning, Information, Critical
        /// </summary>
        public String StatusID { get; set; }

        /// <summary>
        /// Short description of the status
        /// </summary>
        public String Description { get; set; }
    }
}
