// Stands in for the Java.* bindings of Mono.Android (Java.Lang, Java.IO, Java.Util, Java.Interop) that the Android head uses.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing here; in Mono.Android it releases the object's Java peer.
        /// </summary>
        public void Dispose() { }
    }

    public interface ICharSequence
    {
        int Length();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public int Length() => value.Length;
        public override string ToString() => value;
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path) { Path = path; }
        public string Path { get; }
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal abstract TextReader Text { get; }
    }

    public class InputStreamReader : Reader
    {
        readonly StreamReader reader;
        public InputStreamReader(Stream stream) { reader = new StreamReader(stream); }
        internal override TextReader Text => reader;
    }

    public class BufferedReader : Reader
    {
        readonly Reader reader;
        public BufferedReader(Reader reader) { this.reader = reader; }
        internal override TextReader Text => reader.Text;
        /// <summary>The next line without its terminator, or null at the end of the stream.</summary>
        public Task<string> ReadLineAsync() => Text.ReadLineAsync();
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;
        UUID(Guid value) { this.value = value; }
        /// <summary>
        /// Guid.Parse takes forms that Java rejects, such as braces or no hyphens, and throws
        /// FormatException where Java throws IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is UUID u && u.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }
}

namespace Java.Interop
{
    /// <summary>Marks a method that Java callers (UI test tools) reach by the given name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
