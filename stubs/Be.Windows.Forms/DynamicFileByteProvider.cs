// Stand-in for the Be.Windows.Forms HexBox library, which no package registry here serves:
// own code, written from this project's calls.
using System;
using System.Collections.Generic;

namespace Be.Windows.Forms
{
    /// <summary>
    /// Holds its bytes in memory; no file stands behind it, so ApplyChanges only keeps them.
    /// </summary>
    public class DynamicFileByteProvider : IByteProvider
    {
        private readonly List<byte> m_bytes = new List<byte>();

        public event EventHandler Changed;

        public long Length
        {
            get { return m_bytes.Count; }
        }

        public byte ReadByte(long index)
        {
            return m_bytes[(int)index];
        }

        public void WriteByte(long index, byte value)
        {
            m_bytes[(int)index] = value;
            OnChanged();
        }

        public void InsertBytes(long index, byte[] bs)
        {
            m_bytes.InsertRange((int)index, bs);
            OnChanged();
        }

        public void DeleteBytes(long index, long length)
        {
            m_bytes.RemoveRange((int)index, (int)length);
            OnChanged();
        }

        public void ApplyChanges()
        {
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
