using System;
using System.Collections;
using System.Runtime.Remoting;
using ZenlaVo.Common.Types.Interfaces.Pools;

namespace ZenlaVo.Common.Pools
{
	/// <summary>
	/// Keeps returned objects on a last-in, first-out stack and hands them out again before asking
	/// the factory for new ones.
	/// </summary>
	public class ObjectPool :  IObjectPool, IDisposable
	{
		private readonly IObjectFactory factory;
		private readonly Type objectType;
		private readonly Stack stack = Stack.Synchronized(new Stack());

		public ObjectPool(Type objectType, IObjectFactory factory)
		{
			this.objectType = objectType;
			this.factory = factory;
		}

		/// <summary>
		/// Builds its own factory from the type's assembly location and full name; null arguments
		/// select the parameterless constructor.
		/// </summary>
		public ObjectPool(Type type, object[] arguments)
		{
			objectType = type;
			var sKey = type.FullName;
			var sAssemblyName = type.Assembly.CodeBase;
			factory = new ProviderFactory(sAssemblyName, sKey, arguments);
		}

        #region "IObjectPool Members"

        /// <summary>
        /// Pops the most recently released object if one is pooled, otherwise creates a fresh one;
        /// the lock keeps the count check and the pop together.
        /// </summary>
        public object BorrowObject()
		{
			BorrowObjectDelegate oDelegate = () =>
			{
				lock (stack)
				{
					if (stack.Count > 0)
					{
						return stack.Pop();
					}

					return factory.CreateObject();
				}
			};
			return oDelegate();
		}

		public void ReleaseObject(object obj)
		{
			ReleaseObjectDelegate oDelegate = o =>
			{
				// Only objects of exactly the pooled type are kept, so null, subclass or foreign
				// objects are silently dropped.
				if (o == null || o.GetType() != objectType)
				{
					return;
				}

				stack.Push(o);
			};

			oDelegate(obj);
		}

		/// <summary>
		/// Drops pooled objects without disposing them.
		/// </summary>
		public void Clear()
		{
			ClearDelegate oDelegate = stack.Clear;
			oDelegate();
		}

		/// <summary>
		/// Disposes only objects still in the stack; borrowed ones stay with their callers.
		/// </summary>
		public void Dispose()
		{
			DisposeDelegate oDelegate = delegate
			{
				while (stack.Count > 0)
				{
					factory.DisposeObject(stack.Pop());
				}
			};

			oDelegate();
		}

		public int Length
		{
			get
			{
				GetLengthDelegate oDelegate = () => { return stack.Count; };

				return oDelegate();
			}
		}

		#endregion


        #region "Delegates" 

		private delegate object BorrowObjectDelegate();

		private delegate void ReleaseObjectDelegate(object o);

		private delegate void ClearDelegate();

		private delegate void DisposeDelegate();

		private delegate int GetLengthDelegate();

        #endregion

	}

    internal class ProviderFactory : IObjectFactory
    {
		private readonly string assemblyName = "";
		private readonly string fullClassName = "";
		private readonly object[] arguments;

		public ProviderFactory(string assemblyName, string fullClassName, object[] arguments)
		{
			this.assemblyName = assemblyName;
			this.fullClassName = fullClassName;
            this.arguments = arguments;
		}

		#region IObjectFactory Members

		/// <summary>
		/// Loads the assembly from its path on every call and, with arguments, passes them with
		/// BindingFlags.CreateInstance so a constructor is chosen from them.
		/// </summary>
		public object CreateObject()
		{
			ObjectHandle instance;

			if(arguments == null) 
			{
				instance = Activator.CreateInstanceFrom(assemblyName, fullClassName);
			}
			else 
			{
				instance = Activator.CreateInstanceFrom(assemblyName, fullClassName, true, System.Reflection.BindingFlags.CreateInstance, null, arguments, System.Globalization.CultureInfo.CurrentCulture, null);
			}
			
			return (instance != null) ? instance.Unwrap() : null;
		}


		/// <summary>
		/// Objects that are not IDisposable are left as they are.
		/// </summary>
		public void DisposeObject(object o)
		{
			if (o is IDisposable)
			{
				((IDisposable) o).Dispose();
			}
		}

		#endregion
    }
}
