/*
 * Represents a three-part Major.Minor.Revision version number that can be built from a string or
 * from integers, and compares and equates versions part by part. The string constructor and
 * TryParse both go through Parse, which splits the text on dots, reads each part with int.TryParse
 * and rejects negative numbers. Parse keeps the input text so that ToString returns it unchanged,
 * while versions built from integers format themselves. Equality and hashing use only the three
 * numbers, so "1.02.3" and "1.2.3" are equal but print differently.
 */
using System;

namespace Cybevel
{
    public class Version : IComparable<Version>, IEquatable<Version>
    {
        public Version(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("The version must not be null.");
            }

            string[] split = version.Split('.');
            if (split.Length != 3)
            {
                throw new ArgumentException("The version does not have the correct format. " +
                    "Format must be \"Major.Minor.Revision\". Version: " + version + ".");
            }

            // Use the Parse() function to ensure the correct implementation of the version parsing.
            Version ver = Parse(version);
            StringRepresentation = version;

            // Only the numbers are copied from the temporary parsed instance, and the text stored
            // above is kept for ToString.
            Major = ver.Major;
            Minor = ver.Minor;
            Revision = ver.Revision;
        }

        /// <summary>
        /// The defaults make new Version(2) equal to 2.0.0, and because StringRepresentation stays
        /// null, ToString builds "2.0.0" from the numbers.
        /// </summary>
        public Version(int major, int minor = 0, int revision = 0)
        {
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException("Major version number out of range. " +
                    "Major version number cannot be less than 0. Major version number: " + major + ".");
            }
            if (minor < 0)
            {
                throw new ArgumentOutOfRangeException("Minor version number out of range. " +
                    "Minor version number cannot be less than 0. Minor version number: " + minor + ".");
            }
            if (revision < 0)
            {
                throw new ArgumentOutOfRangeException("Revision number out of range. " +
                    "Revision number cannot be less than 0. Revision number: " + revision + ".");
            }

            Major = major;
            Minor = minor;
            Revision = revision;
        }

        /// <summary>
        /// The setters are private and are only assigned during construction, so the three parts
        /// stay fixed and the hash code stays stable while an instance is in a hashed collection.
        /// </summary>
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Revision { get; private set; }
        /// <summary>
        /// This is null for instances built from integers and holds the exact input text for parsed
        /// instances.
        /// </summary>
        private string StringRepresentation { get; set; }

        public static Version Parse(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("The version number parsing input must not be null.");
            }

            string[] split = input.Split('.');
            if (split.Length != 3)
            {
                throw new ArgumentException("The version number parsing input does not have the correct format. " +
                    "Format must be \"Major.Minor.Revision\". Input: " + input + ".");
            }

            // int.TryParse accepts surrounding whitespace and a sign, so " 1" reads as 1 and "-1"
            // reads as -1, which the range checks below then catch. A part beyond the int range,
            // such as "99999999999", fails here.
            if (!int.TryParse(split[0], out int major))
            {
                throw new ArgumentException("Major version number is not an valid number. " +
                    "Major version number must be an integer. Major version number: " + split[0] + ".");
            }
            if (!int.TryParse(split[1], out int minor))
            {
                throw new ArgumentException("Minor version number is not an valid number. " +
                    "Minor version number must be an integer. Minor version number: " + split[1] + ".");
            }
            if (!int.TryParse(split[2], out int revision))
            {
                throw new ArgumentException("Revision number is not an valid number. " +
                    "Revision number must be an integer. Revision number: " + split[2] + ".");
            }

            // Negative parts throw ArgumentException here, rather than the
            // ArgumentOutOfRangeException the integer constructor would throw, so "1.-2.0" fails
            // at the minor part with this message.
            if (major < 0)
            {
                throw new ArgumentException("Major version number out of range. " +
                    "Major version number cannot be less than 0. Major version number: " + major + ".");
            }
            if (minor < 0)
            {
                throw new ArgumentException("Minor version number out of range. " +
                    "Minor version number cannot be less than 0. Minor version number: " + minor + ".");
            }
            if (revision < 0)
            {
                throw new ArgumentException("Revision number out of range. " +
                    "Revision number cannot be less than 0. Revision number: " + revision + ".");
            }

            // Keep the original input string as the string representation of the version.
            return new Version(
                major: major,
                minor: minor,
                revision: revision)
            {
                StringRepresentation = input
            };
        }

        /// <summary>
        /// Any exception from Parse, including one for null input or for "a.b.c", becomes a false
        /// result with result set to null.
        /// </summary>
        public static bool TryParse(string input, out Version result)
        {
            try
            {
                result = Parse(input);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        #region Comparison
        /// <summary>
        /// Parts are compared in order and the first one that differs decides the result. For
        /// 1.10.0 against 1.9.5 the majors are equal and minor 10 beats 9, so the result is
        /// positive. other must not be null.
        /// </summary>
        public int CompareTo(Version other)
        {
            if (Major != other.Major)
            {
                return Major.CompareTo(other.Major);
            }
            if (Minor != other.Minor)
            {
                return Minor.CompareTo(other.Minor);
            }
            return Revision.CompareTo(other.Revision);
        }

        public bool Equals(Version other)
        {
            if ((object)other == null) return false;
            return Major == other.Major && Minor == other.Minor && Revision == other.Revision;
        }

        /// <summary>
        /// Each relational operator calls CompareTo on its left operand, so that operand must not
        /// be null.
        /// </summary>
        public static bool operator >(Version operand1, Version operand2)
        {
            return operand1.CompareTo(operand2) > 0;
        }
        public static bool operator <(Version operand1, Version operand2)
        {
            return operand1.CompareTo(operand2) < 0;
        }
        public static bool operator >=(Version operand1, Version operand2)
        {
            return operand1.CompareTo(operand2) >= 0;
        }
        public static bool operator <=(Version operand1, Version operand2)
        {
            return operand1.CompareTo(operand2) <= 0;
        }
        /// <summary>
        /// The object casts compare references, which keeps these null checks from calling this
        /// operator again. Two nulls are equal, and exactly one null makes the operands unequal.
        /// </summary>
        public static bool operator ==(Version operand1, Version operand2)
        {
            if ((object)operand1 == null)
            {
                return (object)operand2 == null;
            }
            if ((object)operand2 == null)
            {
                return (object)operand1 == null;
            }
            return operand1.Equals(operand2);
        }
        public static bool operator !=(Version operand1, Version operand2)
        {
            if ((object)operand1 == null)
            {
                return (object)operand2 != null;
            }
            if ((object)operand2 == null)
            {
                return (object)operand1 != null;
            }
            return !operand1.Equals(operand2);
        }
        #endregion

        /// <summary>
        /// Parsed versions return their text as written, for example "01.2.3", while others return
        /// the numbers joined by dots.
        /// </summary>
        public override string ToString()
        {
            if (StringRepresentation != null)
            {
                return StringRepresentation;
            }
            return Major + "." + Minor + "." + Revision;
        }

        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            // The as cast yields null for objects of any other type, and those objects compare
            // unequal.
            Version v = o as Version;
            if ((object)v == null)
            {
                return false;
            }
            return Equals(v);
        }

        public override int GetHashCode()
        {
            // The tuple hash combines the same three numbers that Equals compares, so equal
            // versions get equal hashes even when their string forms differ.
            return (Major, Minor, Revision).GetHashCode();
        }
    }
}
