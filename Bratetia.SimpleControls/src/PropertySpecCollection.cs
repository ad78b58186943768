using System;
using System.Collections.Generic;
using System.Collections;

namespace Bratetia.SimpleControls
{
    /// <summary>
    /// Strongly typed collection of PropertySpec objects.
    /// </summary>
    public class PropertySpecCollection : System.Collections.CollectionBase
    {

        /// <summary>
        /// Initializes a new instance of PropertySpecCollection
        /// </summary>
        public PropertySpecCollection()
        {
        }
        /// <summary>
        /// Initializes a new instance of PropertySpecCollection based on another PropertySpecCollection
        /// </summary>
        /// <param name="value">A PropertySpecCollection from which the contents is copied</param>
        public PropertySpecCollection(PropertySpecCollection value)
        {
            // Copies references only, so both collections share the same PropertySpec objects. A
            // null argument throws NullReferenceException.
            this.AddRange(value);
        }
        /// <summary>
        /// Initializes a new instance of PropertySpecCollection containing any array of PropertySpec objects
        /// </summary>
        /// <param name="value">A array of PropertySpec objects with which to intialize the collection</param>
        public PropertySpecCollection(PropertySpec[] value)
        {
            this.AddRange(value);
        }

        /// <summary>
        /// Represents the entry at the specified index of the PropertySpec.
        /// </summary>
        /// <param name="index">The zero-based index of the entry to locate in the collection.</param>
        public PropertySpec this[int index]
        {
            // CollectionBase rejects a null item with ArgumentNullException, both here and in Add
            // and Insert.
            get { return ((PropertySpec)(List[index])); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Adds a PropertySpec with the specified value to the 
        /// PropertySpecCollection .
        /// </summary>
        /// <param name="value">The PropertySpec to add.</param>
        public int Add(PropertySpec value)
        {
            // Duplicates are accepted. Returns the index the item was stored at.
            return (List.Add(value));
        }

        /// <summary>
        /// Copies the elements of an array to the end of the PropertySpecCollection.
        /// </summary>
        /// <param name="value">
        /// An array of type PropertySpec containing the objects to add to the collection.
        /// </param>
        public void AddRange(PropertySpec[] value)
        {
            // value must not be null. Items are added in array order, after the existing ones.
            for (int i = 0; (i < value.Length); i = (i + 1))
            {
                this.Add(value[i]);
            }
        }

        /// <summary>
        /// Adds the contents of another PropertySpecCollection to the end of the collection.
        /// </summary>
        /// <param name="value">
        /// A PropertySpecCollection containing the objects to add to the collection.
        /// </param>
        public void AddRange(PropertySpecCollection value)
        {
            for (int i = 0; (i < value.Count); i = (i + 1))
            {
                this.Add(value[i]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the 
        /// PropertySpecCollection contains the specified PropertySpec.
        /// </summary>
        /// <param name="value">The PropertySpec to locate.</param>
        public bool Contains(PropertySpec value)
        {
            // PropertySpec does not override Equals, so Contains, IndexOf and Remove match the
            // same instance, not an equal name.
            return (List.Contains(value));
        }
        /// <summary>
        /// Copies the PropertySpecCollection values to a one-dimensional Array instance at the 
        /// specified index.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the values copied from PropertySpecCollection .</param>
        /// <param name="index">The index in array where copying begins.</param>
        public void CopyTo(PropertySpec[] array, int index)
        {
            // array needs room for Count items starting at index.
            List.CopyTo(array, index);
        }
        /// <summary>
        /// Returns the index of a PropertySpec in 
        /// the PropertySpecCollection .
        /// </summary>
        /// <param name="value">The PropertySpec to locate.</param>
        public int IndexOf(PropertySpec value)
        {
            return (List.IndexOf(value));
        }
        /// <summary>
        /// Inserts a PropertySpec into the PropertySpecCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">The PropertySpec to insert.</param>
        public void Insert(int index, PropertySpec value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes a specific PropertySpec from the PropertySpecCollection .
        /// </summary>
        /// <param name="value">The PropertySpec to remove from the PropertySpecCollection .</param>
        public void Remove(PropertySpec value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Linear, case-sensitive search. Returns the first spec with that name, or null if there
        /// is none.
        /// </summary>
        public PropertySpec GetByName(string name)
        {
            foreach (PropertySpec ps in this)
                if (ps.Name == name) return ps;
            return null;
        }

    }
}
