namespace System.Diagnostics
{
    /// <summary>
    /// Trace listener that passes every event, data record and written line, as text, to
    /// TraceEventCore.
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
            TraceEventCore(eventCache, source, eventType, id, message ?? string.Empty);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            TraceEvent(eventCache, source, eventType, id, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            TraceEvent(eventCache, source, eventType, id, Convert.ToString(data));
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
