// Stand-in for ADO's Stream object (ADODB.Stream, COM): a text buffer loaded from and saved to a
// file, to which a CDO.Message can be bound. Only the members the Confluence exporter calls.
using System;
using System.IO;

namespace ADODB
{
    public enum SaveOptionsEnum
    {
        adSaveCreateNotExist = 1,
        adSaveCreateOverWrite = 2
    }

    public class Stream
    {
        private bool _open;

        internal string Text { get; set; } = string.Empty;

        public void Open()
        {
            _open = true;
        }

        public void LoadFromFile(string fileName)
        {
            CheckOpen();
            Text = File.ReadAllText(fileName);
        }

        public void SaveToFile(string fileName, SaveOptionsEnum options)
        {
            CheckOpen();
            if (options == SaveOptionsEnum.adSaveCreateNotExist && File.Exists(fileName))
            {
                throw new IOException("File already exists: " + fileName);
            }

            File.WriteAllText(fileName, Text);
        }

        public void Flush()
        {
        }

        public void Close()
        {
            _open = false;
        }

        private void CheckOpen()
        {
            if (!_open)
            {
                throw new InvalidOperationException("The stream is not open.");
            }
        }
    }
}
