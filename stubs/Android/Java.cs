// Stand-in of the Android platform for running the app off-device: the Java.IO and Java.Security parts
// the app uses, over System.IO and System.Security.Cryptography.
using System.Security.Cryptography;

namespace Java.IO
{
    public class File(string path)
    {
        public string AbsolutePath => Path.GetFullPath(path);
    }

    public class FileNotFoundException(string message) : Exception(message) { }

    /// <summary>As in Java, a file that cannot be opened for writing throws FileNotFoundException.</summary>
    public class FileOutputStream
    {
        readonly FileStream stream;

        public FileOutputStream(File file, bool append)
        {
            try
            {
                stream = new FileStream(file.AbsolutePath, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                throw new FileNotFoundException(e.Message);
            }
        }

        public void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);

        public void Close() => stream.Dispose();
    }
}

namespace Java.Security
{
    public class MessageDigest
    {
        readonly IncrementalHash hash;

        MessageDigest(IncrementalHash hash) => this.hash = hash;

        public static MessageDigest GetInstance(string algorithm) =>
            new(IncrementalHash.CreateHash(new HashAlgorithmName(algorithm.Replace("-", ""))));

        public void Update(byte[] input) => hash.AppendData(input);

        public byte[]? Digest() => hash.GetHashAndReset();
    }
}
