/*
 * Keeps XBox values in a strongly typed list built on CollectionBase. Every member forwards to the
 * inherited List, and the indexer casts each stored item back to XBox. The copy constructors
 * append items one at a time through Add.
 */
using System;
using System.Collections.Generic;


namespace Bratetia.Geometry
{
    [Serializable]
    public class XBoxCollection : System.Collections.CollectionBase
    {
        //Constructors
        public XBoxCollection() { }
        public XBoxCollection(XBoxCollection value)
        {
            this.AddRange(value);  //recicle method AddRange(XBoxCollection)
        }
        public XBoxCollection(XBox[] value)
        {
            this.AddRange(value);  //recicle method AddRange(XBox[])
        }
        //Properties
        public XBox this[int index]
        {
            get
            {
                // Throws InvalidCastException if an object other than an XBox reached the list
                // through the untyped IList view.
                return ((XBox)List[index]);
            }
            set
            {
                List[index] = value;
            }
        }

        //Metods

        public int Add(XBox value)
        {
            return (List.Add(value));
        }
        public void AddRange(XBox[] value)
        {
            // A null array throws NullReferenceException at value.Length; an empty array adds
            // nothing.
            for (int i = 0; i < value.Length; i++)
            {
                this.Add(value[i]);
            }
        }
        public void AddRange(XBoxCollection value)
        {
            for (int i = 0; i < value.Count; i++)
            {
                this.Add(value[i]);
            }
        }
        public bool Contains(XBox value)
        {
            // Contains, IndexOf and Remove match by the Equals of the stored objects, so which
            // boxes count as the same depends on XBox's equality.
            return (List.Contains(value));
        }
        public void CopyTo(XBox[] array, int index)
        {
            List.CopyTo(array, index);
        }
        public int IndexOf(XBox value)
        {
            return (List.IndexOf(value));
        }
        public void Insert(int index, XBox value)
        {
            // An index equal to Count appends; an index outside 0..Count throws
            // ArgumentOutOfRangeException.
            List.Insert(index, value);
        }
        public void Remove(XBox value)
        {
            List.Remove(value);
        }
    }
}
