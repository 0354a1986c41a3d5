namespace Evvilix.Sys.Lib.Log
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// A log kept in memory; ToString gives everything written so far. Writes are synchronized,
    /// so background workers and the UI thread may share one writer.
    /// </summary>
    public class MemoryWriter : StringWriter
    {
        public MemoryWriter(int capacity)
            : base(new StringBuilder(capacity))
        { }

        public override void Write(char value)
        {
            lock (GetStringBuilder())
                base.Write(value);
        }

        public override void Write(char[] buffer, int index, int count)
        {
            lock (GetStringBuilder())
                base.Write(buffer, index, count);
        }

        public override void Write(string value)
        {
            lock (GetStringBuilder())
                base.Write(value);
        }

        public override string ToString()
        {
            lock (GetStringBuilder())
                return base.ToString();
        }
    }
}
