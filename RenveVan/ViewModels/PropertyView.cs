/*
 * Describes display rows for a detail view: each Property holds a label, a backing field name, a
 * trimmed text value or an arbitrary object, a kind that tells how to present it, and an edit
 * flag. PropertyGroup collects properties under a title and enumerates them directly from its
 * Properties collection. The string Add overloads drop entries whose value is empty or whitespace
 * unless the entry is editable, so read-only blanks never appear while editable fields always do.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenveVan.ViewModels
{
    public class Property
    {
        public enum PropertyType { Generic, Phone, MobilePhone, Email, Url, Address, Member, NullableYearDate}
	    public string Name { get; private set; }
        public string Field { get; private set; }
        public string Value { get; private set; }
        public object Object { get; private set; }

        public PropertyType Type { get; private set; }
        public bool CanEdit { get; private set; }

        public Property(string name, string value, PropertyType type, bool canEdit)
        {
            Name = name;
            // Values are trimmed on construction, so " 123 " is stored as "123". A null value
            // stays null.
            Value = value?.Trim();
            Type = type;
            CanEdit = canEdit;
        }

        public Property(string name, string field, string value, PropertyType type, bool canEdit)
            :this(name, value, type, canEdit)
        {
            Field = field;
        }

        /// <summary>
        /// This delegates to the four-argument constructor, so Name and Value are empty strings,
        /// Field stays null, and CanEdit is false.
        /// </summary>
        public Property(object value, PropertyType type) :this("", "", type, false)
        {
            Object = value;
        }

        public override string ToString()
        {
            return Name + " = " + Value;
        }

        /// <summary>
        /// Name, Field, Type and CanEdit are kept, but Object is not carried over. The new value is
        /// trimmed like any other.
        /// </summary>
        public Property CloneWithValue(string value)
        {
            return new Property(Name, Field, value, Type, CanEdit);
        }
    }

    public class PropertyGroup: IEnumerable<Property>
    {
        public string Title { get; private set; }
        public ObservableCollection<Property> Properties { get; private set; }

        public PropertyGroup(string title)
        {
            Title = title;
            Properties = new ObservableCollection<Property>();
        }

        public void Add(string name, string field, string value, Property.PropertyType type, bool isEditable)
        {
            // Both operands are booleans, so the non-short-circuit | gives the same result as ||.
            // A whitespace-only value is added only when it is editable.
            if (string.IsNullOrWhiteSpace(value) == false | isEditable)
                Properties.Add(new Property(name, field, value, type, isEditable));
        }

        public void Add(string name, string value, Property.PropertyType type = Property.PropertyType.Generic, bool isEditable = false)
        {
            if (string.IsNullOrWhiteSpace(value) == false | isEditable)
                Properties.Add(new Property(name, value, type, isEditable));
        }

        /// <summary>
        /// Object-valued entries are always added, with no check on the value.
        /// </summary>
        public void Add(object value, Property.PropertyType type)
        {
            Properties.Add(new Property(value, type));
        }

        /// <summary>
        /// Enumerating the group yields its Properties, in insertion order.
        /// </summary>
        IEnumerator<Property> IEnumerable<Property>.GetEnumerator()
        {
            return Properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Properties.GetEnumerator();
        }
    }
}
