/*
 * SemanticVersion holds three non-negative numbers that are set once, either directly or by
 * parsing a dotted string of one to three parts, where missing parts default to zero. It compares
 * versions field by field and gives equality and hashing by value. SemanticVersionRange stores a
 * minimum, a maximum and a support flag, and hands the range test to CalcUtil.IsInRange.
 * SemanticVersionRangeCollection searches its ranges in list order to find the range a version
 * belongs to and whether that range is supported. KnownMetaVersions is one shared static table of
 * such ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Represent a semantic version according to http://semver.org/
    /// </summary>
    public class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
    {
        /// <summary>
        /// MAJOR version when you make incompatible API changes,
        /// </summary>
        public int Major { get; private set; }

        /// <summary>
        /// Minor version when you add functionality in a backwards-compatible manner,
        /// </summary>
        public int Minor { get; private set; }

        /// <summary>
        /// Patch version when you make backwards-compatible bug fixes.
        /// </summary>
        public int Patch { get; private set; }

        public SemanticVersion(int major, int minor, int patch)
        {
            // Both constructors reject negative parts with FormatException, so every instance
            // holds values of zero or more.
            if (major < 0 || minor < 0 || patch < 0)
            {
                throw new FormatException("Values cannot be negative");
            }
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
        }

        /// <summary>
        /// Parses the given string and validates that it is a valid semantic version,
        /// </summary>
        /// <param name="version"> The version string to parse. </param>
        /// <returns> object. </returns>
        /// <exception cref="FormatException"> The version is unexpected. </exception>
        /// <exception cref="ArgumentNullException"> The version is null. </exception>
        public SemanticVersion(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            int major = 0;
            int minor = 0;
            int patch = 0;

            // Example: "2.5" splits into two parts and becomes 2.5.0, and "3" becomes 3.0.0.
            string[] numberParts = version.Split('.');
            // The part count is checked against 1 and 3 by CalcUtil.IsNotInRange, and a failing
            // count throws FormatException.
            if (CalcUtil.IsNotInRange(numberParts.Length, 1, 3))
            {
                throw new FormatException("version");
            }
            // int.Parse throws for a part that is not numeric or does not fit in an int, and those
            // exceptions pass straight to the caller.
            major = int.Parse(numberParts[0]);
            if (numberParts.Length > 1)
            {
                minor = int.Parse(numberParts[1]);
            }
            if (numberParts.Length > 2)
            {
                patch = int.Parse(numberParts[2]);
            }
            // int.Parse accepts a leading minus sign, so a string such as "-1.0" gets past parsing
            // and is stopped only by this check.
            if (major < 0 || minor < 0 || patch < 0)
            {
                throw new FormatException("Values cannot be negative");
            }

            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public static SemanticVersion Parse(string version)
        {
            return new SemanticVersion(version);
        }

        /// <summary>
        /// Every exception from the constructor, whether null input, a bad format or overflow, is
        /// caught and turned into false with a null result.
        /// </summary>
        public static bool TryParse(string version, out SemanticVersion result)
        {
            try
            {
                result = new SemanticVersion(version);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public int CompareTo(SemanticVersion other)
        {
            // A null argument throws here instead of being ranked below every version.
            if (object.ReferenceEquals(other, null))
            {
                throw new ArgumentNullException("other");
            }
            if (this.Equals(other))
            {
                return 0;
            }
            // Fields are compared major first, then minor, then patch, and the first difference
            // decides. Example: this 2.1.9 against other 2.3.0 has equal majors, then other's
            // minor 3 is greater than 1, so the result is -1.
            if (other.Major > this.Major)
            {
                return -1;
            }
            if (other.Major < this.Major)
            {
                return 1;
            }
            if (other.Minor > this.Minor)
            {
                return -1;
            }
            if (other.Minor < this.Minor)
            {
                return 1;
            }
            if (other.Patch > this.Patch)
            {
                return -1;
            }
            if (other.Patch < this.Patch)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns MajorRev.MinorRev.PatchRev
        /// </summary>
        /// <returns> A <see cref="T:System.String" /> that represents this instance. </returns>
        public override string ToString()
        {
            return $"{Major}.{Minor}.{Patch}";
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // The anonymous type's hash is built from the same three values that Equals compares,
            // so equal versions hash alike.
            return new
            {
                Major,
                Minor,
                Patch
            }.GetHashCode();
        }

        /// <summary>
        /// Object Identity Check.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as SemanticVersion);
        }

        /// <summary>
        /// Checks equality on Major.Minor.Patch values
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SemanticVersion other)
        {
            // The cast to object keeps this null test from calling the overloaded == operator.
            if ((object)other == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            return Major == other.Major &&
                   Minor == other.Minor &&
                   Patch == other.Patch;
        }

        public static bool operator ==(SemanticVersion ver1, SemanticVersion ver2)
        {
            // ReferenceEquals makes two nulls equal. A null ver1 with a non-null ver2 gives null
            // from ver1?.Equals, and null == true is false.
            return object.ReferenceEquals(ver1, ver2) || ver1?.Equals(ver2) == true;
        }

        public static bool operator !=(SemanticVersion ver1, SemanticVersion ver2)
        {
            return !(ver1 == ver2);
        }

        public static bool operator >(SemanticVersion ver1, SemanticVersion ver2)
        {
            // A null left side makes the lifted comparison false. A null right side with a
            // non-null left side throws from CompareTo. The other three relational operators
            // behave the same way.
            return ver1?.CompareTo(ver2) > 0;
        }

        public static bool operator >=(SemanticVersion ver1, SemanticVersion ver2)
        {
            return ver1?.CompareTo(ver2) >= 0;
        }

        public static bool operator <(SemanticVersion ver1, SemanticVersion ver2)
        {
            return ver1?.CompareTo(ver2) < 0;
        }

        public static bool operator <=(SemanticVersion ver1, SemanticVersion ver2)
        {
            return ver1?.CompareTo(ver2) <= 0;
        }
    }

    /// <summary>
    /// Range of semantic versions and if they are supported
    /// </summary>
    public class SemanticVersionRange
    {
        public SemanticVersion Minimum { get; private set; }

        public SemanticVersion Maximum { get; private set; }

        public bool IsSupported { get; private set; }

        public SemanticVersionRange(SemanticVersion min, SemanticVersion max, bool isSupported)
        {
            Minimum = min;
            Maximum = max;
            IsSupported = isSupported;
        }

        public bool Includes(SemanticVersion version)
        {
            // Both bounds are passed as given, so how they are treated is up to
            // CalcUtil.IsInRange.
            return CalcUtil.IsInRange(version, Minimum, Maximum);
        }
    }

    /// <summary>
    /// List of SemanticVersionRanges
    /// </summary>
    public class SemanticVersionRangeCollection : List<SemanticVersionRange>
    {
        /// <summary>
        /// Upper bounds use int.MaxValue for minor or patch so that any value of those fields lies
        /// below them. The 1.0.0 entry is listed but flagged unsupported.
        /// </summary>
        public static readonly SemanticVersionRangeCollection KnownMetaVersions =
            new SemanticVersionRangeCollection
            {
                new SemanticVersionRange(new SemanticVersion(1, 0, 0), new SemanticVersion(1, 0, 0), false),
                new SemanticVersionRange(new SemanticVersion(2, 0, 0), new SemanticVersion(2, int.MaxValue, int.MaxValue), true),
                new SemanticVersionRange(new SemanticVersion(3, 0, 0), new SemanticVersion(3, 1, int.MaxValue), true),
            };

        public bool Includes(SemanticVersion version)
        {
            return this.Any(a => a.Includes(version));
        }

        public bool Supports(SemanticVersion version)
        {
            // GetRange returns null when no range matches, and the comparison with true turns that
            // into false.
            return this.GetRange(version)?.IsSupported == true;
        }

        public SemanticVersionRange GetRange(SemanticVersion version)
        {
            // The first matching range in list order wins, so if ranges overlap, their position
            // decides which support flag applies.
            return this.FirstOrDefault(a => a.Includes(version));
        }

        /// <summary>
        /// Min uses SemanticVersion's IComparable ordering. For KnownMetaVersions this gives 2.0.0,
        /// the lower of the two supported minimums. With no supported ranges, LINQ's Min over a
        /// reference type returns null.
        /// </summary>
        public SemanticVersion MinSupported => this
            .Where(a => a.IsSupported)
            .Select(b => b.Minimum)
            .Min();
    }
}
