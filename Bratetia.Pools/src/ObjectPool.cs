/*
 * Keeps a reusable stack of objects that a factory creates on demand and disposes at the end.
 * BorrowObject pops a pooled object or asks the factory for a new one; ReleaseObject pushes an
 * object back only if its exact runtime type matches the constructor's type; Dispose empties the
 * stack through the factory. Each public member runs its body through a private delegate invoked
 * at once.
 */
using System;
using System.Collections;

namespace Bratetia.Pools {

    public class ObjectPool:IDisposable {

        public ObjectPool(Type objectType, IPoolObjectFactory factory) {
            this.objectType = objectType;
            this.factory = factory;
        }
        
        public object BorrowObject() {
            object result = null;
            BorrowObjectDelegate f = () => {
                lock (this.stack.SyncRoot) {
                    if (this.stack.Count>0) result= this.stack.Pop();
                }
                if (result == null) result=this.factory.CreateObject();
                return result;
            };
            result = f();
            return result;
        }

        public void ReleaseObject(object obj) {
            ReleaseObjectDelegate f = delegate(object o) {
                    if (o == null) return;
                    // This compares exact types, so an instance of a subclass of objectType is
                    // dropped, not pooled.
                    if (o.GetType() != this.objectType) return;
                    // Contains scans the whole stack, so releasing the same object twice leaves
                    // one copy.
                    if (!this.stack.Contains(o)) this.stack.Push(o);
            };
            f(obj);
        }

        public void Clear() {
            // Objects are dropped without factory.DisposeObject, unlike Dispose.
            ClearDelegate f = delegate() { this.stack.Clear(); };
            f();
        }

        public int Length { 
            get {
                int result = 0;
                GetLengthDelegate f = () => { return this.stack.Count; };
                result = f();
                return result;
            }
        }

        public void Dispose() {
            DisposeDelegate f = delegate() { while (this.stack.Count >0) this.factory.DisposeObject(this.stack.Pop());};
            f();
        }

        #region Atributos Privados

        readonly private IPoolObjectFactory factory;

        readonly private Type objectType;

        private Stack stack = Stack.Synchronized(new Stack());

        #endregion

        #region Delegates

        private delegate object BorrowObjectDelegate();

        private delegate void ReleaseObjectDelegate(object o);

        private delegate void ClearDelegate();

        private delegate void DisposeDelegate();

        private delegate int GetLengthDelegate();

        #endregion

    }
}
