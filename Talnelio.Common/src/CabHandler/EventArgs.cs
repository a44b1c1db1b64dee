namespace Talnelio.Common.CabHandler
{
    using System;

    /// <summary>A decrypt callback from the cabinet library.</summary>
    public class FdiDecryptEventArgs : EventArgs
    {
        public FdiDecryptEventArgs(FdiDecrypt decrypt)
        {
            this.Decrypt = decrypt;
        }

        public FdiDecrypt Decrypt { get; private set; }

        /// <summary>Set by a handler to cancel the extraction.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>A file has been written into a cabinet.</summary>
    public class FilePlacedEventArgs : EventArgs
    {
        public FilePlacedEventArgs(string cabinetName, string fileName, int fileSize, bool continuation)
        {
            this.CabinetName = cabinetName;
            this.FileName = fileName;
            this.FileSize = fileSize;
            this.Continuation = continuation;
        }

        public string CabinetName { get; private set; }

        public string FileName { get; private set; }

        public int FileSize { get; private set; }

        public bool Continuation { get; private set; }
    }

    /// <summary>The next cabinet of a set is needed; a handler may change where it is looked for.</summary>
    public class NextCabinetEventArgs : EventArgs
    {
        public NextCabinetEventArgs(string cabinetName, string cabinetPath)
        {
            this.CabinetName = cabinetName;
            this.CabinetPath = cabinetPath;
        }

        public string CabinetName { get; private set; }

        public string CabinetPath { get; set; }

        public bool Cancel { get; set; }
    }

    /// <summary>A notification from the cabinet library while extracting.</summary>
    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(FdiNotificationType notificationType, FdiNotification notification)
        {
            this.NotificationType = notificationType;
            this.Notification = notification;
        }

        public FdiNotificationType NotificationType { get; private set; }

        public FdiNotification Notification { get; private set; }

        /// <summary>The value handed back to the library; -1 aborts.</summary>
        public int Result { get; set; }
    }

    /// <summary>Progress of building a cabinet.</summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(FciStatus status, int value1, int value2)
        {
            this.Status = status;
            this.Value1 = value1;
            this.Value2 = value2;
        }

        public FciStatus Status { get; private set; }

        public int Value1 { get; private set; }

        public int Value2 { get; private set; }
    }
}
