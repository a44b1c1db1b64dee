// Stand-in for CDO for Windows 2000's Message object (CDO.Message, COM): a MIME mail message bound
// to an ADODB.Stream through its DataSource; attachments added are written back into the stream
// as parts of a multipart/mixed message on Save. Only the members the Confluence exporter calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CDO
{
    public class Message
    {
        private readonly List<string> _attachments = new List<string>();

        public Message()
        {
            DataSource = new DataSource(this);
        }

        public DataSource DataSource { get; }

        /// <summary>The From header of the bound message.</summary>
        public string From => Header("From");

        /// <summary>The Date header of the bound message; DateTime.MinValue when it has none.</summary>
        public DateTime ReceivedTime => DateTime.TryParse(Header("Date"), out var date) ? date : DateTime.MinValue;

        public object AddAttachment(string url, string userName, string password)
        {
            if (!File.Exists(url))
            {
                throw new FileNotFoundException("Attachment not found", url);
            }

            _attachments.Add(url);
            return url;
        }

        internal ADODB.Stream Stream { get; set; }

        private string Header(string name)
        {
            var text = Stream?.Text ?? string.Empty;
            var headers = text.Split(new[] { "\r\n\r\n", "\n\n" }, 2, StringSplitOptions.None)[0];
            var line = headers.Split('\n').Select(l => l.TrimEnd('\r'))
                .FirstOrDefault(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
            return line?.Substring(name.Length + 1).Trim();
        }

        /// <summary>
        /// Writes the message with its added attachments into the bound stream.
        /// </summary>
        internal void Save()
        {
            if (Stream == null)
            {
                throw new InvalidOperationException("The message is not bound to a stream.");
            }

            if (_attachments.Count == 0)
            {
                return;
            }

            var parts = Stream.Text.Split(new[] { "\r\n\r\n", "\n\n" }, 2, StringSplitOptions.None);
            var headers = parts[0].Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            var body = parts.Length > 1 ? parts[1] : string.Empty;
            var contentType = headers.FirstOrDefault(l => l.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase)) ?? "Content-Type: text/plain";
            headers = headers.Where(l => !l.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase) && !l.StartsWith("MIME-Version:", StringComparison.OrdinalIgnoreCase)).ToList();

            var boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();
            foreach (var header in headers)
            {
                sb.Append(header).Append("\r\n");
            }

            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            sb.Append("--").Append(boundary).Append("\r\n").Append(contentType).Append("\r\n\r\n").Append(body).Append("\r\n");
            foreach (var file in _attachments)
            {
                var name = Path.GetFileName(file);
                sb.Append("--").Append(boundary).Append("\r\n");
                sb.Append("Content-Type: application/octet-stream; name=\"").Append(name).Append("\"\r\n");
                sb.Append("Content-Transfer-Encoding: base64\r\n");
                sb.Append("Content-Disposition: attachment; filename=\"").Append(name).Append("\"\r\n\r\n");
                sb.Append(Convert.ToBase64String(File.ReadAllBytes(file), Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            }

            sb.Append("--").Append(boundary).Append("--\r\n");
            Stream.Text = sb.ToString();
            _attachments.Clear();
        }
    }

    /// <summary>
    /// Binds a message to the object that holds its content.
    /// </summary>
    public class DataSource
    {
        private readonly Message _message;

        internal DataSource(Message message)
        {
            _message = message;
        }

        public void OpenObject(object source, string interfaceName)
        {
            _message.Stream = source as ADODB.Stream ?? throw new ArgumentException("Only an ADODB.Stream can be opened.", nameof(source));
        }

        public void Save()
        {
            _message.Save();
        }
    }
}
