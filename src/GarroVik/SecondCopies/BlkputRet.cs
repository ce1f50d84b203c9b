/*
 * Records one block of a block upload: its index, offset and length in the file, plus sent and
 * result fields.
 */
using System;
namespace GarroVik
{
    public class BlkputRet
    {
        public long Offset { get; set; }

        public long Length { get; set; }

        public bool IsSent { get; set; }

        public int Index { get; set; }

        public bool OK { get; set; }

        public string Ctx { get; set; }

        public string CheckSum { get; set; }

        public uint Crc32 { get; set; }

        public string ETag { get; set; }
    }
}
