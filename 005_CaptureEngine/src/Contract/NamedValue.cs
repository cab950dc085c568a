/*
 * Pairs a raw value with an optional display string. Equality and hashing cover both parts, so two
 * values with the same raw value but different text are distinct. ToString prefers the display
 * string.
 */
using System;

namespace CaptureEngine.Contract
{
    public readonly struct NamedValue<T> : IEquatable<NamedValue<T>>
    {
        public NamedValue(T raw, string presentationString)
        {
            (Raw, PresentationString) = (raw, presentationString);
        }

        public T Raw { get; }
        public string PresentationString { get; }

        bool IEquatable<NamedValue<T>>.Equals(NamedValue<T> other)
        {
            return Equals(in other);
        }

        public bool Equals(in NamedValue<T> other)
        {
            // Two null raws are equal, and a null raw never equals a non-null one; otherwise
            // Raw.Equals decides. The presentation strings must also match exactly, compared
            // ordinally and case-sensitively.
            return ((Raw == null && other.Raw == null) || (Raw != null && Raw.Equals(other.Raw))) && PresentationString == other.PresentationString;
        }

        public override bool Equals(object obj)
        {
            return obj is NamedValue<T> other && Equals(in other);
        }

        public static bool operator ==(in NamedValue<T> left, in NamedValue<T> right)
        {
            return left.Equals(in right);
        }

        public static bool operator !=(in NamedValue<T> left, in NamedValue<T> right)
        {
            return !left.Equals(in right);
        }

        public override int GetHashCode()
        {
            return (Raw, PresentationString).GetHashCode();
        }

        public override string ToString()
        {
            // Falls back to the raw value's own text when no presentation string was supplied.
            return PresentationString ?? Raw.ToString();
        }
    }
}
