/*
 * Immutable pair of a key and its items, with equality and hashing taken over both parts.
 */
using System;
using System.Collections.Generic;

namespace BackEnd;

internal sealed class TypeListPair<T0, T1>
{
    public TypeListPair(T0 type, T1 list)
    {
        Key = type;
        Items = list;
    }

    public T0 Key { get; }
    public T1 Items { get; }

    public override bool Equals(object obj)
    {
        var other = obj as TypeListPair<T0, T1>;
        // A null or differently typed obj makes other null, so the result is false. Items uses
        // T1's default comparer, which for a list type without its own Equals means the same
        // instance.
        return this == other || other != null &&
            EqualityComparer<T0>.Default.Equals(Key, other.Key) &&
            EqualityComparer<T1>.Default.Equals(Items, other.Items);
    }
    public override int GetHashCode()
    {
        var hash = -1352154824 + EqualityComparer<T0>.Default.GetHashCode(Key);
        hash = hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(Items);
        return hash;
    }
    /// <summary>
    /// A null Key or Items is passed as null, which string.Format writes as empty text.
    /// </summary>
    public override string ToString() => string.Format(null, LabelCache.Get(1127891205), Key?.ToString(), Items?.ToString());
}
