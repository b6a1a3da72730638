// Stand-in for the Be.Windows.Forms HexBox library, which no package registry here serves:
// own code, written from this project's calls.
using System;

namespace Be.Windows.Forms
{
    /// <summary>
    /// The bytes that a HexBox shows and edits.
    /// </summary>
    public interface IByteProvider
    {
        long Length { get; }
        byte ReadByte(long index);
        void WriteByte(long index, byte value);
        void InsertBytes(long index, byte[] bs);
        void DeleteBytes(long index, long length);
        void ApplyChanges();
        event EventHandler Changed;
    }
}
