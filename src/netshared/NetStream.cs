/*
 * Gives a bounded byte cursor over a window of a caller-owned array, starting at origin and
 * spanning length bytes. Read and Write share one position and advance it, and both throw once it
 * reaches length.
 */
namespace netshared
{
    public class NetStream
    {
        public NetStream(byte[] buffer, int origin, int length)
        {
            _buffer = buffer;
            _origin = origin;
            _length = length;

            // Checked once at construction, so every later index stays inside the array as long as
            // the position stays below length.
            if (_origin + _length > _buffer.Length)
            {
                throw new System.Exception(StringExt.Fmt("buffer parameters incorrect buf len {0}, stream len {1}, orig {2}",
                    _buffer.Length, _length, _origin));
            }
        }

        public byte Read()
        {
            if (_position >= _length)
            {
                throw new System.Exception("read beyond stream");
            }

            return _buffer[_origin + _position++];
        }

        /// <summary>
        /// Peeks without moving the position. With position 3 and length 5, ahead 0 and 1 succeed
        /// and ahead 2 throws, because 3 + 2 = 5 is not below 5.
        /// </summary>
        public byte LookAhead(int ahead)
        {
            if (_position + ahead >= _length)
            {
                throw new System.Exception("read beyond stream");
            }
            return _buffer[_origin + _position + ahead];
        }

        /// <summary>
        /// Indexes from the start of the window and ignores Position, so the same pos always gives
        /// the same byte.
        /// </summary>
        public byte AbsoluteLook(int pos)
        {
            if (pos < 0 || pos >= Length)
            {
                throw new System.Exception(
                    StringExt.Fmt("invalid pos: length {0}, pos {1}", _length, pos));
            }

            return _buffer[_origin + pos];
        }

        public byte Write(byte b)
        {
            if (_position >= _length)
            {
                throw new System.Exception("write beyond stream");
            }

            // Stores the byte, advances the position and returns the stored value.
            return _buffer[_origin + _position++] = b;
        }

        private byte[] _buffer;
        private int _length;
        private int _origin;
        private int _position;

        /// <summary>
        /// The setter accepts any value. Read, Write and LookAhead check bounds only when they are
        /// next used.
        /// </summary>
        public int Position { get { return _position; } set { _position = value; } }
        public int Length { get { return _length; } }
    };
}
