using System.Globalization;
using System.IO;
using System.Text;

namespace Custom.Tool
{
    /// <summary>
    /// Reads a text stream (an OBJ file) word by word through a buffer: the last word read is kept
    /// for Is / GetString, and numbers are parsed straight from the stream.
    /// </summary>
    public class CharReadHelper
    {
        private readonly StreamReader _reader;
        private readonly char[] _buffer;
        private int _bufferLength;
        private int _position;
        private readonly StringBuilder _word = new StringBuilder();

        public bool endReached { get; private set; }

        /// <summary>The character at the read position ('\0' at the end).</summary>
        public char currentChar { get; private set; }

        public CharReadHelper(StreamReader reader, int bufferSize)
        {
            _reader = reader;
            _buffer = new char[bufferSize];
            Fill();
        }

        private void Fill()
        {
            _bufferLength = _reader.Read(_buffer, 0, _buffer.Length);
            _position = 0;
            endReached = _bufferLength <= 0;
            currentChar = endReached ? '\0' : _buffer[0];
        }

        public void MoveNext()
        {
            if (endReached) return;
            _position++;
            if (_position >= _bufferLength) Fill();
            else currentChar = _buffer[_position];
        }

        public void SkipWhitespaces()
        {
            while (!endReached && char.IsWhiteSpace(currentChar)) MoveNext();
        }

        /// <summary>
        /// Skips white space (line ends too); newLinePassed tells whether a line ended (or the
        /// text did) on the way.
        /// </summary>
        public void SkipWhitespaces(out bool newLinePassed)
        {
            newLinePassed = false;
            while (!endReached && char.IsWhiteSpace(currentChar))
            {
                if (currentChar == '\n') newLinePassed = true;
                MoveNext();
            }
            if (endReached) newLinePassed = true;
        }

        public void SkipUntilNewLine()
        {
            while (!endReached && currentChar != '\n') MoveNext();
            MoveNext();
        }

        /// <summary>The next word: the characters up to white space.</summary>
        public void ReadUntilWhiteSpace()
        {
            _word.Clear();
            while (!endReached && !char.IsWhiteSpace(currentChar))
            {
                _word.Append(currentChar);
                MoveNext();
            }
        }

        /// <summary>The rest of the line (without its line end) as the word.</summary>
        public void ReadUntilNewLine()
        {
            _word.Clear();
            while (!endReached && currentChar != '\n')
            {
                if (currentChar != '\r') _word.Append(currentChar);
                MoveNext();
            }
            MoveNext();
        }

        public bool Is(string other)
        {
            if (other.Length != _word.Length) return false;
            for (int i = 0; i < other.Length; i++)
            {
                if (_word[i] != other[i]) return false;
            }
            return true;
        }

        public string GetString(int startIndex = 0)
        {
            return startIndex >= _word.Length ? string.Empty : _word.ToString(startIndex, _word.Length - startIndex);
        }

        /// <summary>The number up to white space (0 when there is none).</summary>
        public double ReadDouble()
        {
            ReadUntilWhiteSpace();
            double.TryParse(_word.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }

        /// <summary>
        /// The integer at the read position, or int.MinValue when there is none; the rest of the
        /// word (as "/2/3" in a face "1/2/3") is skipped.
        /// </summary>
        public int ReadInt()
        {
            bool negative = false;
            if (!endReached && currentChar == '-')
            {
                negative = true;
                MoveNext();
            }
            bool hasDigits = false;
            long value = 0;
            while (!endReached && currentChar >= '0' && currentChar <= '9')
            {
                value = value * 10 + (currentChar - '0');
                hasDigits = true;
                MoveNext();
            }
            while (!endReached && !char.IsWhiteSpace(currentChar)) MoveNext();
            if (!hasDigits) return int.MinValue;
            return (int)(negative ? -value : value);
        }
    }
}
