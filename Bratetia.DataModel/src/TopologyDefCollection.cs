/*
 * Typed list of TopologyDef items on CollectionBase that turns the base class's insert, remove and
 * clear hooks into public before-and-after events. CollectionBase calls each overridden hook
 * around its own list change; the hook wraps index and item in a CollectionEventArgs and hands it
 * to the matching raiser, which invokes the event. One SuspendEvents flag, shared by every hook
 * and raiser, silences all six events while it is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Bratetia.DataModel
{
    internal class TopologyDefCollection : System.Collections.CollectionBase
    {
        
        #region OnEvents

        
        #region OnClear

        /// <summary>
        /// Checked both in the overridden hooks and again in each raiser, so events stay silent
        /// even when a subclass calls a raiser directly.
        /// </summary>
        private bool suspendEvents = false;

        public bool SuspendEvents
        {
            get { return suspendEvents; }
            set { suspendEvents = value; }
        }
        /// <summary>
        /// Clearing and Cleared receive null rather than an EventArgs instance, so handlers must
        /// not dereference e.
        /// </summary>
        protected override void OnClear()
        {
            if (!this.suspendEvents)
            {
                OnClearing(null);
            }
        }


        protected override void OnClearComplete()
        {
            if (!this.suspendEvents)
            {
                OnCleared(null);
            }
        }


        /// <summary>
        /// Runs before the item enters the list; an exception from an Inserting handler propagates
        /// out of Add or Insert and the item is not added.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (!this.suspendEvents)
            {
                CollectionEventArgs eventArgs = new CollectionEventArgs(index, value);
                OnInserting(eventArgs);
            }
        }


        /// <summary>
        /// Runs after the item is in the list; CollectionBase takes the item out again if this hook
        /// throws, so a failing Inserted handler undoes the insert.
        /// </summary>
        protected override void OnInsertComplete(int index, object value)
        {
            if (!this.suspendEvents)
            {
                CollectionEventArgs eventArgs = new CollectionEventArgs(index, value);
                OnInserted(eventArgs);
            }
        }


        /// <summary>
        /// Runs before removal with the item's current index; a throwing Removing handler leaves
        /// the item in place.
        /// </summary>
        protected override void OnRemove(int index, object value)
        {
            if (!this.suspendEvents)
            {
                CollectionEventArgs eventArgs = new CollectionEventArgs(index, value);
                OnRemoving(eventArgs);
            }
        }


        protected override void OnRemoveComplete(int index, object value)
        {
            if (!this.suspendEvents)
            {

                CollectionEventArgs eventArgs = new CollectionEventArgs(index, value);
                OnRemoved(eventArgs);
            }
        }

        #endregion


        #region Clearing BE

        /// <summary>
        /// Seeded with an empty delegate that subscribers hold no reference to, so the event never
        /// becomes null and the raisers invoke it without a null check.
        /// </summary>
        public event EventHandler Clearing = delegate { return; };

        protected virtual void OnClearing(EventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.Clearing(this, e);
            }

        }
        #endregion


        #region Cleared BE
        public event EventHandler Cleared = delegate { return; };
        protected virtual void OnCleared(EventArgs e) 
        {
            if (!this.suspendEvents)
            {
                this.Cleared(this, e);
            }
        }

        #endregion


        #region Inserting BE
        public event CollectionEventHandler Inserting = delegate { return; };

        protected virtual void OnInserting(CollectionEventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.Inserting(this, e);
            }

        }
        #endregion


        #region Inserted BE
        public event CollectionEventHandler Inserted = delegate { return; };

        protected virtual void OnInserted(CollectionEventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.Inserted(this, e);
            }
        }

        #endregion


        #region Removing BE
        public event CollectionEventHandler Removing = delegate { return; };
        protected virtual void OnRemoving(CollectionEventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.Removing(this, e);
            }            
        }

        #endregion


        #region Removed BE
        public event CollectionEventHandler Removed = delegate { return; };
        protected virtual void OnRemoved(CollectionEventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.Removed(this, e);
            }
        }

        #endregion


        


        #endregion

        #region CollectionEventArgs

        /// <summary>
        /// Carries the affected position and item; every hook here passes the real index, so -1
        /// remains only when the constructor is bypassed by setting nothing.
        /// </summary>
        public class CollectionEventArgs : EventArgs
        {
            private object value = null;
            private int index = -1;

            public CollectionEventArgs(int index, object value)
            {
                this.index = index;
                this.Value = value;
            }

            public int Index
            {
                get { return index; }
                set { this.index = value; }
            }

            public object Value
            {
                get { return value; }
                set { this.value = value; }
            }
        }

        #endregion


        /// <summary>
        /// Returns the position the item was stored at; CollectionBase rejects a null value with
        /// ArgumentNullException before any event fires.
        /// </summary>
        public int Add(TopologyDef value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Removes the first equal item; CollectionBase throws ArgumentException when the item is
        /// not in the list.
        /// </summary>
        public void Remove(TopologyDef value)
        {
            List.Remove(value);
        }

        public void Insert(int index, TopologyDef value)
        {
            List.Insert(index, value);
        }

        public bool Contains(TopologyDef value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Setting goes through CollectionBase's set hooks, which this class does not override, so
        /// replacing an item raises none of the events above.
        /// </summary>
        public TopologyDef this[int index]
        {
            get
            {
                return ((TopologyDef)List[index]);
            }
            set
            {
                List[index] = value;
            }
        }
        public void CopyTo(TopologyDef[] array, int index)
        {
            List.CopyTo(array, index);
        }

        #region CollectionEventHandler

        public delegate void CollectionEventHandler(object sender, CollectionEventArgs e);

        #endregion
    }
}
