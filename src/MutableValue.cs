/*
 * Holds a value that changes only through TrySetValue, which accepts a new value only when its
 * hash differs from the stored one. The initial value's hash is recorded, so setting that value
 * again returns false.
 */
namespace BelbeVo;

public class MutableValue<T>
{
    private int _hashCode;

    public T Value { get; private set; }

    public bool TrySetValue(T value)
    {
        int hash = HashCodeGen.Generate(value);

        if ( _hashCode == hash ) return false;

        _hashCode = hash;
        Value = value;
        return true;
    }

    public MutableValue(T initialValue = default)
    {
        Value = initialValue;
        _hashCode = HashCodeGen.Generate(initialValue);
    }
}
