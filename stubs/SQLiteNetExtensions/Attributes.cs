// Stands in for SQLiteNetExtensions.Attributes: relationship attributes read by the extensions in Extensions.cs.
// A relationship property is no column of its own, so each one derives sqlite-net's IgnoreAttribute.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation { None = 0, CascadeRead = 1, CascadeInsert = 2, CascadeDelete = 4, All = 7 }

    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
        public bool ReadOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : RelationshipAttribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : RelationshipAttribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
        public Type ForeignType { get; }
    }
}
