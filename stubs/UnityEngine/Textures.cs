// Stand-in for Unity's Texture, Texture2D, TextureFormat and Sprite: sizes only, blank pixels; a PNG's size is read and
// EncodeToPNG writes a valid blank PNG.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        protected int w, h;

        public virtual int width => w;
        public virtual int height => h;
    }

    public class Texture2D : Texture
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored and no mip levels exist, unlike Unity, which allocates
        /// a full mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }
        // For the host: how often the screen was read into it and applied.
        public int readPixelsCount { get; private set; }

        // Takes the size from a PNG's IHDR chunk; other data is refused and the texture keeps its size.
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also accepts JPG and fills in the decoded pixels; here a JPG
            // returns false and no pixel data is ever kept.
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(Signature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
                return false;
            int pw = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), ph = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            if (pw <= 0 || ph <= 0)
                return false;
            w = pw;
            h = ph;
            format = TextureFormat.RGBA32;
            return true;
        }

        // The screen here is blank: nothing to copy.
        public void ReadPixels(Rect source, int destX, int destY) => readPixelsCount++;

        /// <summary>
        /// Does nothing here, unlike Unity, where Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            int channels = format == TextureFormat.RGB24 ? 3 : 4;
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;
            header[9] = (byte)(channels == 3 ? 2 : 6);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * channels];
                for (int y = 0; y < h; y++)
                    z.Write(row);
            }
            var png = new MemoryStream();
            png.Write(Signature);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var c = new byte[12 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(c, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, c, 4);
            data.CopyTo(c, 8);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in c.AsSpan(4, 4 + data.Length))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(c.AsSpan(8 + data.Length), ~crc);
            s.Write(c);
        }
    }

    public class Sprite : Object
    {
        Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => texture == null ? null : new Sprite { texture = texture, rect = rect };
    }
}
