namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Internal to this assembly. Only Loud and None differ in how a file over 2GB is reported.
    /// </summary>
    enum FileSizeNotificationMode
    {
        /// <summary>
        /// Upload normally with no notification
        /// </summary>
        Silent,
        /// <summary>
        /// Write a message to the log if file size > 2GB
        /// </summary>
        Loud,
        /// <summary>
        /// Write simple message if file size > 2GB
        /// </summary>
        None
    }
}
