// Stand-in for Mono.Android's media store: content URIs, the content resolver with the device's
// media provider (images land in the shared storage under the device's root; each row added is
// written as a "media:" line on standard output, as the gallery would list it), MIME types and the
// media scanner.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Net
{
    /// <summary>
    /// An immutable URI.
    /// </summary>
    public sealed class Uri : Java.Lang.Object, OS.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// The file:// URI of the file.
        /// </summary>
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => this.text;

        public override bool Equals(object obj) => obj is Uri other && other.text == this.text;

        public override int GetHashCode() => this.text.GetHashCode();
    }
}

namespace Android.Content
{
    /// <summary>
    /// Column values of a row to insert.
    /// </summary>
    public class ContentValues : Java.Lang.Object
    {
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public void Put(string key, string value) => this.Values[key] = value;
    }

    /// <summary>
    /// The app's access to content providers; here the device's media store of images, each row a
    /// file in the shared storage.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        private static readonly Dictionary<Net.Uri, string> Rows = new Dictionary<Net.Uri, string>();
        private static int lastId;

        /// <summary>
        /// Adds a media row: an empty file named by DisplayName in RelativePath of the shared
        /// storage. Returns the row's URI.
        /// </summary>
        public Net.Uri Insert(Net.Uri url, ContentValues values)
        {
            string folder = Path.Combine(OS.Environment.ExternalStorageDirectory.AbsolutePath, values.Values[Provider.MediaStore.IMediaColumns.RelativePath]);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, values.Values[Provider.MediaStore.IMediaColumns.DisplayName]);
            System.IO.File.WriteAllBytes(path, Array.Empty<byte>());
            return Add(url, path);
        }

        /// <summary>
        /// Opens the row's file for writing.
        /// </summary>
        public Stream OpenOutputStream(Net.Uri uri)
        {
            lock (Rows)
            {
                return new FileStream(Rows[uri], FileMode.Create, FileAccess.Write);
            }
        }

        /// <summary>
        /// Removes the row and its file; returns the number of rows deleted.
        /// </summary>
        public int Delete(Net.Uri url, string where, string[] selectionArgs)
        {
            lock (Rows)
            {
                if (!Rows.Remove(url, out string path))
                {
                    return 0;
                }

                System.IO.File.Delete(path);
                return 1;
            }
        }

        internal static Net.Uri Add(Net.Uri table, string path)
        {
            lock (Rows)
            {
                var uri = Net.Uri.Parse($"{table}/{++lastId}");
                Rows[uri] = path;
                Console.Out.WriteLine($"media: {uri} {path}");
                return uri;
            }
        }
    }
}

namespace Android.Provider
{
    /// <summary>
    /// The media provider's contract.
    /// </summary>
    public static class MediaStore
    {
        /// <summary>
        /// Columns of every media row.
        /// </summary>
        public interface IMediaColumns
        {
            const string DisplayName = "_display_name";
            const string MimeType = "mime_type";
            const string RelativePath = "relative_path";
        }

        public static class Images
        {
            public static class Media
            {
                public static Net.Uri ExternalContentUri { get; } = Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android.Webkit
{
    /// <summary>
    /// File extensions to MIME types.
    /// </summary>
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg",
            ["jpeg"] = "image/jpeg",
            ["png"] = "image/png"
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => Types.GetValueOrDefault(extension.ToLowerInvariant());
    }
}

namespace Android.Media
{
    /// <summary>
    /// A connection to the media scanner service, which indexes files into the media store.
    /// Callbacks arrive on a thread of the service, as on Android.
    /// </summary>
    public class MediaScannerConnection : Java.Lang.Object
    {
        private readonly IMediaScannerConnectionClient client;

        public MediaScannerConnection(Context context, IMediaScannerConnectionClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Binds the scanner service ("media scanner: connected" on standard output); the client
        /// hears OnMediaScannerConnected.
        /// </summary>
        public void Connect()
        {
            Console.Out.WriteLine("media scanner: connected");
            Task.Run(this.client.OnMediaScannerConnected);
        }

        /// <summary>
        /// Releases the scanner service ("media scanner: disconnected" on standard output).
        /// </summary>
        public void Disconnect() => Console.Out.WriteLine("media scanner: disconnected");

        /// <summary>
        /// Adds the file to the media store; the client hears OnScanCompleted with its URI.
        /// </summary>
        public void ScanFile(string path, string mimeType)
        {
            Task.Run(() => this.client.OnScanCompleted(path, Content.ContentResolver.Add(Provider.MediaStore.Images.Media.ExternalContentUri, path)));
        }

        /// <summary>
        /// Hears the scanner's connection and scan results.
        /// </summary>
        public interface IMediaScannerConnectionClient
        {
            void OnMediaScannerConnected();

            void OnScanCompleted(string path, Net.Uri uri);
        }
    }
}
