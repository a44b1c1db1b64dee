namespace System.Diagnostics
{
    /// <summary>
    /// Trace listener base that hands every traced event, data item and written line to one
    /// method, TraceEventCore, with the text of the message.
    /// </summary>
    public abstract class TraceListener2 : TraceListener
    {
        protected TraceListener2(string name)
            : base(name)
        {
        }

        protected abstract void TraceEventCore(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message);

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                return;
            TraceEventCore(eventCache, source, eventType, id, message ?? string.Empty);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            TraceEvent(eventCache, source, eventType, id, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            TraceEvent(eventCache, source, eventType, id, data == null ? string.Empty : data.ToString());
        }

        public override void Write(string message)
        {
            TraceEvent(null, Name, TraceEventType.Information, 0, message);
        }

        public override void WriteLine(string message)
        {
            Write(message);
        }
    }
}
