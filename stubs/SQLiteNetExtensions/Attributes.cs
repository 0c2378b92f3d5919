// Stand-in for SQLiteNetExtensions.Attributes: the relationship attributes the models carry (sqlite-net ignores the marked properties as columns).
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey) { ForeignKey = foreignKey; }
        public string ForeignKey { get; }
        public CascadeOperation CascadeOperations { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>The named key is a property of the child type holding this entity's primary key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null) : base(inverseForeignKey) { }
    }

    /// <summary>The named key is a property of this type holding the other's primary key, or else of the other type holding this one's.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null) : base(foreignKey) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
        public Type ForeignType { get; }
    }
}
