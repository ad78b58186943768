/*
 * Describes topology errors and keeps them in a list. A TopologyError pairs an error kind and text
 * with the id of the layer holding the errors, the identifier of the offending element and its
 * geometry, all set by the constructor and changeable afterwards. TopologyErrorCollection is a
 * typed CollectionBase list of these records that can be filled from an array or from another
 * collection.
 */
using System;
using System.Collections.Generic;
using Bratetia.Geometry;

namespace Bratetia.DataModel
{
    public class TopologyError
    {
        private TopologyErrorType errorType;

        /// <summary>
        /// Tipo de error
        /// </summary>
        public TopologyErrorType ErrorType
        {
            get { return errorType; }
            set { errorType = value; }
        }

        private string description = "";
        /// <summary>
        /// Descripción del error
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        private long selectLyrId;
        /// <summary>
        /// Id de la capa que contiene los errores
        /// </summary>
        public long SelectLyrId
        {
            get { return selectLyrId; }
            set { selectLyrId = value; }
        }

        private IGeometry errorGeometry;
        /// <summary>
        /// Geometria del elemento que produce error
        /// </summary>
        public IGeometry ErrorGeometry
        {
            get { return errorGeometry; }
            set { errorGeometry = value; }
        }


        private long subjectOID;
        /// <summary>
        /// Codigo (SIGPAC) del elemento al que pertenece la geometria que 
        /// produce el error
        /// </summary>
        public long SubjectOID
	    {
		    get { return subjectOID;}
		    set { subjectOID = value;}
	    }
        
         


        
        /// <summary>
        /// Assigns the fields directly with no checks, so a null description replaces the
        /// empty-string default and a null geometry is stored as given.
        /// </summary>
        public TopologyError(TopologyErrorType errorType, string description, long selectLyrId,long subjectOID,IGeometry errorGeometry)
        {
            this.errorType = errorType;
            this.description = description;
            this.selectLyrId = selectLyrId;
            this.subjectOID = subjectOID;
            this.errorGeometry = errorGeometry;
        }
        
    }

    [Serializable()]
    public class TopologyErrorCollection : System.Collections.CollectionBase
    {
        public TopologyErrorCollection()
        {
            
        }

        /// <summary>
        /// Copies references, not the errors themselves: both collections then hold the same
        /// TopologyError objects. A null argument throws NullReferenceException inside AddRange.
        /// </summary>
        public TopologyErrorCollection(TopologyErrorCollection value)
        {
            this.AddRange(value);
        }
        
        public TopologyErrorCollection(TopologyError[] value)
        {
            this.AddRange(value);
        }
        
        public TopologyError this[int index]
        {
            get
            {
                return ((TopologyError)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }
        
        public int Add(TopologyError value)
        {
            return List.Add(value);
        }
        
        
        /// <summary>
        /// Appends in array order through Add, so a null element is rejected by CollectionBase with
        /// ArgumentNullException after the earlier elements are already in.
        /// </summary>
        public void AddRange(TopologyError[] value)
        {
            for (int i = 0; (i < value.Length); i = (i + 1))
            {
                this.Add(value[i]);
            }
        }
        
        public void AddRange(TopologyErrorCollection value)
        {
            for (int i = 0; (i < value.Count); i = (i + 1))
            {
                this.Add(value[i]);
            }
        }
        
        /// <summary>
        /// TopologyError does not override Equals, so Contains, IndexOf and Remove match by
        /// reference: a new error with the same field values is not found.
        /// </summary>
        public bool Contains(TopologyError value)
        {
            return List.Contains(value);
        }
        
        public void CopyTo(TopologyError[] array, int index)
        {
            List.CopyTo(array, index);
        }
        
        public int IndexOf(TopologyError value)
        {
            return List.IndexOf(value);
        }
        
        public void Insert(int index, TopologyError value)
        {
            List.Insert(index, value);
        }
        
        /// <summary>
        /// Throws ArgumentException from CollectionBase when that exact instance is not in the
        /// list.
        /// </summary>
        public void Remove(TopologyError value)
        {
            List.Remove(value);
        }
    }

}
