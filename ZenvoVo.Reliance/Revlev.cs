using System;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// A firmware revision, major.minor.build. The default revision 0.0.0 stands for an unknown
    /// one.
    /// </summary>
    public class Revlev : IComparable<Revlev>
    {
        /// <summary>
        /// Gives 0.0.0.
        /// </summary>
        public Revlev()
        {
        }

        public Revlev(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// Parses "1.2.3" or "1.2"; throws FormatException for anything else.
        /// </summary>
        public Revlev(string revlev)
        {
            // Surrounding whitespace is trimmed; null gives FormatException, a non-number part
            // FormatException, a too large part OverflowException. "1.2" equals "1.2.0".
            var parts = revlev?.Trim().Split('.');
            if (parts == null || parts.Length < 2 || parts.Length > 3)
                throw new FormatException($"Not a revision: {revlev}");

            Major = int.Parse(parts[0]);
            Minor = int.Parse(parts[1]);
            Build = parts.Length == 3 ? int.Parse(parts[2]) : 0;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Build { get; }

        public static Revlev From(string revlev)
        {
            return new Revlev(revlev);
        }

        public int CompareTo(Revlev other)
        {
            // Any revision sorts after null.
            if (other is null)
                return 1;

            var major = Major.CompareTo(other.Major);
            if (major != 0)
                return major;

            var minor = Minor.CompareTo(other.Minor);
            return minor != 0 ? minor : Build.CompareTo(other.Build);
        }

        public override bool Equals(object obj) => obj is Revlev other && CompareTo(other) == 0;

        /// <summary>
        /// Matches Equals, since both use only the three parts.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Major, Minor, Build);

        public override string ToString() => $"{Major}.{Minor}.{Build}";

        /// <summary>
        /// Two nulls are equal.
        /// </summary>
        public static bool operator ==(Revlev a, Revlev b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Revlev a, Revlev b) => !(a == b);

        public static bool operator <(Revlev a, Revlev b) => Compare(a, b) < 0;

        public static bool operator >(Revlev a, Revlev b) => Compare(a, b) > 0;

        public static bool operator <=(Revlev a, Revlev b) => Compare(a, b) <= 0;

        public static bool operator >=(Revlev a, Revlev b) => Compare(a, b) >= 0;

        /// <summary>
        /// Null sorts before any revision, so null &lt; 0.0.0 is true.
        /// </summary>
        private static int Compare(Revlev a, Revlev b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
    }
}
