// Stand-in for Mono.Android's Java.Lang, Java.IO and Java.Util bindings and Android.Util/Runtime
// helpers that the Android code calls: objects, boxed numbers, exceptions, files and file streams,
// comparators and the device's locale.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Java.Lang
{
    /// <summary>
    /// The base of bound Java objects.
    /// </summary>
    public class Object : IDisposable
    {
        public static implicit operator Object(int value) => new Integer(value);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A boxed int.
    /// </summary>
    public sealed class Integer : Object
    {
        private readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public int IntValue() => this.value;
    }

    /// <summary>
    /// Helpers for longs.
    /// </summary>
    public static class Long
    {
        public static int Signum(long value) => Math.Sign(value);
    }

    /// <summary>
    /// Work to run.
    /// </summary>
    public interface IRunnable
    {
        void Run();
    }

    /// <summary>
    /// The base of Java exceptions.
    /// </summary>
    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class Exception : Throwable
    {
        public Exception(string message = null) : base(message)
        {
        }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message = null) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    /// <summary>
    /// A path in the device's file system.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        private readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public File(File parent, string child) : this(Path.Combine(parent.path, child))
        {
        }

        public string AbsolutePath => Path.GetFullPath(this.path);

        public bool Exists() => System.IO.File.Exists(this.path) || Directory.Exists(this.path);

        /// <summary>
        /// Creates this folder; false when it exists or its parent does not.
        /// </summary>
        public bool Mkdir()
        {
            if (this.Exists() || !Directory.Exists(Path.GetDirectoryName(this.AbsolutePath)))
            {
                return false;
            }

            Directory.CreateDirectory(this.path);
            return true;
        }

        /// <summary>
        /// Creates this file empty; false when it exists.
        /// </summary>
        public bool CreateNewFile()
        {
            try
            {
                new FileStream(this.path, FileMode.CreateNew).Dispose();
                return true;
            }
            catch (System.IO.IOException) when (this.Exists())
            {
                return false;
            }
        }

        public override string ToString() => this.path;
    }

    /// <summary>
    /// Writes bytes to a file.
    /// </summary>
    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream stream;

        public FileOutputStream(File file)
        {
            this.stream = new FileStream(file.AbsolutePath, FileMode.Create, FileAccess.Write);
            this.FD = new FileDescriptor(this.stream);
        }

        public FileDescriptor FD { get; }

        public void Write(byte[] buffer) => this.stream.Write(buffer);

        public Task WriteAsync(byte[] buffer) => this.stream.WriteAsync(buffer, 0, buffer.Length);

        public Task FlushAsync() => this.stream.FlushAsync();

        public void Close() => this.stream.Dispose();

        protected override void Dispose(bool disposing) => this.Close();
    }

    /// <summary>
    /// An open file.
    /// </summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        private readonly FileStream stream;

        internal FileDescriptor(FileStream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Forces the written bytes to the disk.
        /// </summary>
        public void Sync() => this.stream.Flush(true);
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// Orders two objects.
    /// </summary>
    public interface IComparator
    {
        int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs);
    }

    /// <summary>
    /// A language and country.
    /// </summary>
    public sealed class Locale : Java.Lang.Object
    {
        private Locale(string language, string country)
        {
            this.Language = language;
            this.Country = country;
        }

        /// <summary>
        /// The device's language setting: ANDROID_STANDIN_LOCALE (e.g. de_CH), else en_US.
        /// </summary>
        public static Locale Default { get; } = Parse(Environment.GetEnvironmentVariable("ANDROID_STANDIN_LOCALE") ?? "en_US");

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => this.Country == "" ? this.Language : $"{this.Language}_{this.Country}";

        private static Locale Parse(string tag)
        {
            string[] parts = tag.Split('_', '-');
            return new Locale(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1].ToUpperInvariant() : "");
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// A width and a height in pixels.
    /// </summary>
    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message = null) : base(message)
        {
        }
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// Resource id fix-ups of the generated Resource class.
    /// </summary>
    public static class ResourceIdManager
    {
        /// <summary>
        /// Merges the resource ids of referenced Android libraries into the app's Resource class.
        /// The app references no such library, so there is nothing to merge.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
