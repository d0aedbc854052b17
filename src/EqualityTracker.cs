/*
 * Remembers only the hash of the last accepted value and writes a new value into the caller's
 * field only when its hash differs. The field itself is never read, so changes made to it
 * elsewhere go unnoticed.
 */
namespace BelbeVo;

public class EqualityTracker<T>
{
    private int _hashCode;

    public bool TrySetValue(ref T target, T value)
    {
        int hash = HashCodeGen.Generate(value);

        if (_hashCode == hash) return false;

        _hashCode = hash;
        target = value;
        return true;
    }

    public EqualityTracker(T initialValue = default)
    {
        _hashCode = HashCodeGen.Generate(initialValue);
    }
}
