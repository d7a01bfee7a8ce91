using System.IO;

namespace ZenvoVo.Core
{
    /// <summary>
    /// The bytes of a file (firmware image, logo, configuration). A path that cannot be read gives
    /// an empty file rather than an exception.
    /// </summary>
    public class BinaryFile
    {
        private readonly byte[] _data;

        private BinaryFile(byte[] data)
        {
            _data = data ?? new byte[0];
        }

        public bool Empty => _data.Length == 0;

        public static BinaryFile From(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new BinaryFile(null);

            try
            {
                return new BinaryFile(File.ReadAllBytes(path));
            }
            catch (IOException)
            {
                return new BinaryFile(null);
            }
        }

        public static BinaryFile From(byte[] data)
        {
            return new BinaryFile((byte[])data?.Clone());
        }

        public byte[] GetData()
        {
            return (byte[])_data.Clone();
        }
    }
}
