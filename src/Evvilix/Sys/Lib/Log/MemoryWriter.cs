namespace Evvilix.Sys.Lib.Log
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// A log kept in memory; ToString gives everything written so far.
    /// </summary>
    public class MemoryWriter : StringWriter
    {
        public MemoryWriter(int capacity)
            : base(new StringBuilder(capacity))
        { }
    }
}
