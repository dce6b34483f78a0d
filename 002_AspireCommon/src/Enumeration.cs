/*
 * Base class for class-style enumerations. Subclasses expose their instances as public static
 * fields, and GetAll finds them by reflection. Equality, hashing and ordering all depend on Id,
 * and equality also requires the same runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public abstract class Enumeration : IComparable
{
    public string Name { get; private set; }
    public int Id { get; private set; }

    protected Enumeration(int id, string name)
    {
        (Id, Name) = (id, name);
    }

    public override string ToString() => Name;

    /// <summary>
    /// Only public static fields declared directly on T are read. Cast&lt;T&gt; runs lazily, so any
    /// such field that is not a T throws InvalidCastException during enumeration.
    /// </summary>
    public static IEnumerable<T> GetAll<T>() where T : Enumeration =>
        typeof(T).GetFields(BindingFlags.Public |
                            BindingFlags.Static |
                            BindingFlags.DeclaredOnly)
                 .Select(f => f.GetValue(null))
                 .Cast<T>();

    public override bool Equals(object obj)
    {
        if (obj is not Enumeration otherValue)
        {
            return false;
        }

        // Two different subclasses that share an Id are still unequal. Matching Ids give matching
        // hashes, so this stays consistent with GetHashCode.
        var typeMatches = GetType().Equals(obj.GetType());
        var valueMatches = Id.Equals(otherValue.Id);

        return typeMatches && valueMatches;
    }

    public int CompareTo(object other)
    {
        if(other == null)
        {
            throw new ArgumentNullException("other was null, will give bad result");
        }
        // A non-null argument that is not an Enumeration throws InvalidCastException here.
        return Id.CompareTo(((Enumeration)other).Id);
    }

    public override int GetHashCode() => Id;
}
