/*
 * Holds permissions as a nine-bit mask, three bits each for user, group and other, in OctalValue.
 * It converts that mask to and from the three-digit form such as 755 and to the "rwxr-xr-x" text
 * form. Equality and hashing compare only the mask.
 */
using System.Text;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Represents POSIX file mode permissions.
    /// </summary>
    internal readonly struct PosixFileMode : IEquatable<PosixFileMode>
    {
        public static readonly PosixFileMode Clear = new PosixFileMode(0);
        public static readonly PosixFileMode Full = FromDecimal(777);

        /// <summary>
        /// octalValue is the raw bit mask, not decimal digits: 493 (0x1ED) means rwxr-xr-x. Use
        /// FromDecimal for the 755 form.
        /// </summary>
        public PosixFileMode(int octalValue)
        {
            this.OctalValue = octalValue;
        }

        public static bool operator ==(PosixFileMode mode1, PosixFileMode mode2) => Equals(mode1, mode2);
        public static bool operator !=(PosixFileMode mode1, PosixFileMode mode2) => !Equals(mode1, mode2);

        public int OctalValue { get; }

        /// <summary>
        /// Reads three bits per class and writes them as digits. Example: bits 0x1ED give 7, 5, 5,
        /// which is 755.
        /// </summary>
        public int DecimalValue => GetDecimalValue(
            user: (this.OctalValue >> 6) & 7,
            group: (this.OctalValue >> 3) & 7,
            other: (this.OctalValue >> 0) & 7
        );

        /// <summary>
        /// Each decimal digit is one class. Example: 755 gives user 7, group 5, other 5, then
        /// (7&lt;&lt;6)|(5&lt;&lt;3)|5 = 493. Only the last three digits are read, so 1755 gives
        /// the same result.
        /// </summary>
        public static PosixFileMode FromDecimal(int mode)
        {
            var user = (mode / 100) % 10;
            var group = (mode / 10) % 10;
            var other = mode % 10;

            return new PosixFileMode(GetOctalValue(user, group, other));
        }

        public static bool Equals(PosixFileMode mode1, PosixFileMode mode2) => mode1.OctalValue == mode2.OctalValue;

        public bool Equals(PosixFileMode other) => Equals(this, other);

        public override bool Equals(object? obj) => obj is PosixFileMode other && Equals(this, other);

        public override int GetHashCode() => this.OctalValue.GetHashCode();

        /// <summary>
        /// Nine characters, three per class from user to other. Example: 493 gives "rwxr-xr-x".
        /// </summary>
        public override string ToString()
        {
            var buffer = new StringBuilder(9);
            FormatSegment((this.OctalValue >> 6) & 7, buffer);
            FormatSegment((this.OctalValue >> 3) & 7, buffer);
            FormatSegment((this.OctalValue >> 0) & 7, buffer);
            return buffer.ToString();
        }

        private static int GetOctalValue(int user, int group, int other)
        {
            return (user << 6) | (group << 3) | other;
        }

        private static int GetDecimalValue(int user, int group, int other)
        {
            return (user * 100) + (group * 10) + other;
        }

        /// <summary>
        /// Bit 4 maps to r, bit 2 to w and bit 1 to x, with '-' for each clear bit.
        /// </summary>
        private static void FormatSegment(int segment, StringBuilder buffer)
        {
            buffer.Append((segment & 4) != 0 ? 'r' : '-');
            buffer.Append((segment & 2) != 0 ? 'w' : '-');
            buffer.Append((segment & 1) != 0 ? 'x' : '-');
        }
    }
}
