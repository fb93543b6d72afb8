/*
 * Wraps a value of any type with implicit conversions both ways, so a Tweakable<T> can be assigned
 * from, and used as, a plain T.
 */
namespace FENRELIX
{
    public struct Tweakable<T>
    {
        public T Value { get; private set; }

        public Tweakable(T value)
        {
            Value = value;
        }

        public static implicit operator Tweakable<T>(T value)
        {
            return new Tweakable<T>(value);
        }

        public static implicit operator T(Tweakable<T> tweakable)
        {
            return tweakable.Value;
        }

        public override string ToString()
        {
            // A null value prints as an empty string instead of throwing.
            return Value == null ? string.Empty : Value.ToString();
        }
    }
}
