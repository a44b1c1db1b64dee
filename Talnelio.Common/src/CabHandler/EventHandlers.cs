/*
 * Declares five sender-plus-args delegate shapes, one for each event kind: decrypt, file placed,
 * next cabinet, notify and progress.
 */
namespace Talnelio.Common.CabHandler
{
    public delegate void DecryptEventHandler(object sender, FdiDecryptEventArgs e);

    public delegate void FilePlacedEventHandler(object sender, FilePlacedEventArgs e);

    public delegate void NextCabinetEventHandler(object sender, NextCabinetEventArgs e);

    public delegate void NotifyEventHandler(object sender, NotifyEventArgs e);

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
