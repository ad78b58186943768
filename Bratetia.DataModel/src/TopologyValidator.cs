/*
 * Checks child areas against parent areas and reports problem areas in four collections: gaps, not
 * contained, overlaps and loops, in that index order. With no parents Validate unions the children
 * and keeps inner rings that overlap any given XBox; with parents it takes, per parent, the
 * children the data model returns for today and computes both differences. Overlaps and loops
 * always come from the children passed in, and a last pass drops any result area whose surface is
 * zero or negative. Validating, GettingData, ValidationFinished and ValidationException are each
 * seeded with an empty delegate, so their raisers need no null check.
 */
using System;
using Bratetia.Geometry;


namespace Bratetia.DataModel
{
    public class TopologyValidator
    {
        internal TopologyValidator()
        {
        }

        #region funciones
        public GAreaCollection[] Validate(GAreaCollection children, GAreaCollection parents, XBoxCollection xbc)
        {
            GAreaCollection[] results = new GAreaCollection[]{
                                                        new GAreaCollection(),		//gaps
                                                        new GAreaCollection(),		//notContained
		                                                new GAreaCollection(),		//overlaps
		                                                new GAreaCollection()		//loops
                                                    };

            using (BlockTimer timer = new BlockTimer())
            {
                // Without parents there is nothing to subtract, so only rings left after merging
                // the children are examined; xbc is consulted only on this path.
                if (parents.Count == 0)
                {
                    GAreaCollection area = PolyBoolOp.Union(children);
                    foreach (GArea ga in area)
                    {
                        // Starts at index 1, so the first ring of each merged area is never
                        // reported.
                        for (int i = 1; i < ga.Count; i++)
                        {
                            //Comprobación de XBox. Si aparece como solapamiento algo que
                            //no está fehacientemente dentro de una parcela, lo eliminamos
                            GRing gr = ga[i];
                            gr.Reverse();
                            GArea hole = new GArea(gr);
                            foreach (XBox xb in xbc)
                            {
                                // The Contains check stops a hole that overlaps several XBox items
                                // from being added once per item.
                                if (hole.Overlaps(xb))
                                {
                                    if (!results[1].Contains(hole))
                                    {
                                        results[1].Add(hole); //huecos dentro de la cuña se consideran not contained
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (GArea par in parents)
                    {
                        // Children here come from the data model for this parent and today's date,
                        // not from the children argument.
                        GAreaCollection children_aux = DinaNetDataModel.Instance.GetChildren(par, DateTime.Today);
                        // Child area outside the parent goes to slot 0 and parent area not covered
                        // by children to slot 1; results from all parents are concatenated.
                        results[0].AddRange(PolyBoolOp.Difference(children_aux, par, false));
                        results[1].AddRange(PolyBoolOp.Difference(par, children_aux, false));
                    }
                }

                // Replaces the empty collection created above instead of adding to it.
                results[2] = PolyBoolOp.Overlaps(children, false);

                // comprobar areas mal formadas (loops)
                results[3] = CheckLoops(children);

                //Eliminamos errores de surface<=0
                foreach (GAreaCollection aux in results)
                {
                    // Walks backwards so RemoveAt does not shift items still to be visited.
                    for (int i = aux.Count - 1; i >= 0; i--)
                    {
                        GArea area = aux[i];
                        if (area.Surface <= 0)
                        {
                            //Area mal formada. Borrada de los errores.
                            aux.RemoveAt(i);
                        }
                    }
                }
            }
            return results;
        }
        /// <summary>
        /// Two passes: HasLoops picks candidates, and only those whose zero-distance buffer returns
        /// more than one area are reported, so a loop that a zero buffer keeps as one piece is not
        /// an error.
        /// </summary>
        private GAreaCollection CheckLoops(GAreaCollection children)
        {
            GAreaCollection loopsChildren1 = new GAreaCollection();
            GAreaCollection loopsChildren = new GAreaCollection();
            foreach (GArea child in children)
            {
                if (child.HasLoops())
                {
                    loopsChildren1.Add(child);
                }
            }
            foreach (GArea ga in loopsChildren1)
            {
                if (PolyBoolOp.Buffer(ga, 0).Count > 1)
                {
                    loopsChildren.Add(ga);
                }
            }
            return loopsChildren;
        }

        /// <summary>
        /// Takes an area when the parent contains its centroid, so an area crossing the parent's
        /// boundary is still taken when its centroid lies inside.
        /// </summary>
        private GAreaCollection ExtractChildren(GAreaCollection gac, GArea parent)
        {
            GAreaCollection children = new GAreaCollection();

            foreach (GArea ga in gac)
            {
                if (parent.Contains(ga.Centroid))
                {
                    children.Add(ga);
                }
            }
            return children;
        }
        #endregion

        #region evento: Validating

        #region Añadir(+=), Eliminar(-=)

        /// <summary>
        /// Custom accessors make subscribing lock-free: each attempt builds the new delegate from a
        /// snapshot and retries when another thread changed the field in between, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        public event ValidatingEventHandler Validating
        {
            add
            {
                ValidatingEventHandler validatingDel;
                ValidatingEventHandler initialValue;

                do
                {
                    initialValue = this.validating;
                    validatingDel = (ValidatingEventHandler)Delegate.Combine(initialValue, value);
                }
                while (initialValue !=
                    System.Threading.Interlocked.CompareExchange(
                    ref this.validating, validatingDel, initialValue
                    //NOTA: Si al llamar a CompareExchange el valor
                    //de validating es == a intialValue, entonces 
                    //validating=validatingDel. En cualquier caso el
                    //método devuelve el valor que tenía validating
                    ));
            } //Se suscribe un método a una instancia del evento
            // Same retry loop with Delegate.Remove; removing a handler that was never added leaves
            // the list unchanged.
            remove
            {
                ValidatingEventHandler validatingDel;
                ValidatingEventHandler initialValue;

                do
                {
                    initialValue = this.validating;
                    validatingDel = (ValidatingEventHandler)Delegate.Remove(initialValue, value);
                }
                while (initialValue !=
                    System.Threading.Interlocked.CompareExchange(ref this.validating, validatingDel, initialValue));
            } //Se cancela la suscripción
        }
        #endregion

        #region Clase
        public class ValidatingEventArgs : EventArgs
        {
            private TopologyDef topology;

            public TopologyDef TopologyDef
            {
                get { return topology; }
                set { topology = value; }
            }


            public ValidatingEventArgs(TopologyDef topology) : base() 
            {
                this.topology = topology;
            }
        }
        #endregion

        #region Delegado
        public delegate void ValidatingEventHandler(object sender, ValidatingEventArgs e);

        /// <summary>
        /// Starts as an empty delegate subscribers hold no reference to, so Remove can never clear
        /// it and OnValidating invokes it directly.
        /// </summary>
        private ValidatingEventHandler validating = delegate { return; };
        #endregion

        #region OnValidating
        protected virtual void OnValidating(ValidatingEventArgs e) { this.validating(this, e); }
        #endregion
        #endregion

        #region evento: GettingData

        #region Añadir(+=), Eliminar(-=)
        public event EventHandler GettingData = delegate { return; };
        #endregion

        #region OnGettingData
        protected virtual void OnGettingData(System.EventArgs e)
        {
            this.GettingData(this, e);
        }
        #endregion

        #endregion

        #region evento: ValidationFinished

        #region Añadir(+=), Eliminar(-=)
        public event EventHandler ValidationFinished = delegate { return; };
        #endregion

        #region OnValidationFinished
        protected virtual void OnValidationFinished(System.EventArgs e)
        {
            this.ValidationFinished(this, e);
        }
        #endregion

        #endregion

        #region evento: ValidationException

        #region Añadir(+=), Eliminar(-=)
        public event ValidationExceptionEventHandler ValidationException = delegate { return; };
        #endregion
               #region Clase
        /// <summary>
        /// Wraps the exception for handlers; the property is settable, and since all handlers share
        /// one args object, a replacement is seen by handlers invoked after it.
        /// </summary>
        public class ValidationExceptionEventArgs: System.EventArgs
        {
            private Exception exception = null;
            public Exception Exception
            {
                get{return exception;}
                set{exception = value;}
            }

            public ValidationExceptionEventArgs(Exception ex)
            {
                this.exception = ex;
            }
        }
        #endregion


        #region Delegado
        public delegate void ValidationExceptionEventHandler(object sender, ValidationExceptionEventArgs e);
        #endregion


        #region OnValidationException
        protected virtual void OnValidationException(ValidationExceptionEventArgs e)
        {
            this.ValidationException(this, e);
        }
        #endregion

        #endregion
    }
}
