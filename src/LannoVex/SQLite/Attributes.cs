using System;

namespace LannoVex.SQLite
{
    /// <summary>
    /// Key column of a typed table; several on one class make a composite key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public int Value { get; }

        public MaxLengthAttribute(int length)
        {
            Value = length;
        }
    }

    /// <summary>
    /// Column of the index Name at position Order; unique when the second argument is not 0.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IndexedAttribute : Attribute
    {
        public string Name { get; }
        public bool Unique { get; }
        public int Order { get; }

        public IndexedAttribute(string name, int unique, int order)
        {
            Name = name;
            Unique = unique != 0;
            Order = order;
        }
    }
}
