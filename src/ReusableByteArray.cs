/*
 * A byte buffer with a separate valid length. It grows only when a longer copy arrives, so one
 * instance can be refilled with frames of different sizes.
 */
using System;

namespace Meldator.NeoRetroBox
{
    public class ReusableByteArray
    {
        public byte[] bytes = [];
        public int length;

        public void CloneArray(byte[] source, int length)
        {
            // For example, a 10-byte buffer given 4 bytes keeps its 10 bytes and sets length to 4.
            // Readers must stop at length, because bytes beyond it are stale.
            if (bytes.Length < length) bytes = new byte[length];
            Array.Copy(source, bytes, length);
            this.length = length;
        }

        /// <summary>
        /// The destination needs room for offset plus length bytes, or Array.Copy throws.
        /// </summary>
        public void CopyIntoArray(byte[] destination, int offset) => Array.Copy(bytes, 0, destination, offset, length);
    }
}
