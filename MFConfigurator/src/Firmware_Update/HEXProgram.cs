using System.Collections.Generic;
using System.IO;

namespace QuadSensor_Configurator.Firmware_Update
{
    /// <summary>
    /// A firmware program read from an Intel HEX file: runs of contiguous bytes, and the
    /// image the bootloader takes (the signature, then each run as address, length and
    /// bytes, all big-endian, in address order).
    /// </summary>
    internal class HEXProgram
    {
        /// <summary>
        /// One contiguous run of program bytes starting at Address; Data returns a copy of what has
        /// been written so far.
        /// </summary>
        public class Block
        {
            public uint Address;
            internal readonly MemoryStream Bytes = new MemoryStream();
            public byte[] Data { get { return Bytes.ToArray(); } }
        }

        private readonly uint Signature;

        public readonly List<Block> Blocks = new List<Block>();

        public byte[] Image;

        public HEXProgram(uint signature)
        {
            Signature = signature;
        }

        // A record that continues the previous block extends it; any other starts a new block.
        public void AddBlock(uint address, byte[] data)
        {
            Block last = Blocks.Count > 0 ? Blocks[Blocks.Count - 1] : null;
            // Only the most recent block can be extended. A record that jumps back or lands on an
            // earlier block starts a new block, so overlapping data is not merged.
            if (last == null || last.Address + last.Bytes.Length != address)
            {
                last = new Block { Address = address };
                Blocks.Add(last);
            }
            last.Bytes.Write(data, 0, data.Length);
        }

        public void CreateImage()
        {
            // Blocks are sorted so the image is in address order even if the file's records were
            // not. Blocks with equal addresses keep no guaranteed order.
            Blocks.Sort((a, b) => a.Address.CompareTo(b.Address));
            MemoryStream image = new MemoryStream();
            Write(image, Signature);
            foreach (Block b in Blocks)
            {
                Write(image, b.Address);
                // The length counts bytes, so a block of 0x40 bytes is written as 00 00 00 40.
                Write(image, (uint)b.Bytes.Length);
                b.Bytes.WriteTo(image);
            }
            Image = image.ToArray();
        }

        private static void Write(Stream s, uint v)
        {
            // Most significant byte first: 0x12345678 becomes 12 34 56 78.
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
        }
    }
}
