/*
 * Typed wrapper over a non-generic Stack of edit steps whose Peek and Pop return null instead of
 * throwing when the stack is empty.
 */
using System;
using System.Collections;

namespace Bratetia.DataModel
{
	internal class EditStepStack
	{
		private readonly Stack stack = new Stack();

		public EditStep Peek()
		{
			EditStep result = null;
			if (stack.Count > 0)
			{
				result = (EditStep)this.stack.Peek();
			}
			return result;
		}

		public EditStep Pop()
		{
			EditStep result = null;
			if (stack.Count > 0)
			{
				result = (EditStep)this.stack.Pop();
			}
			return result;
		}

		/// <summary>
		/// Temporarily unload the stack.
		/// Reload it times count so the original order is restored.
		/// </summary>
		public EditStep[] Items()
		{
			// Pops every step into an array, top first, then pushes them back from the last entry
			// to restore the order; its[0] is the top step.
			int times = this.stack.Count;
			EditStep[] its = new EditStep[times];
			for (int i = 0; i < times; i++)
			{
				EditStep obj = Pop();
				its[i] = obj;
			}
			for (int i = its.Length - 1; i >= 0; i--)
			{
				Push(its[i]);
			}
			return its;
		}

		public void Push(EditStep obj)
		{
			this.stack.Push(obj);
		}

		public void Clear()
		{
			this.stack.Clear();
		}

		public bool Contains(EditStep obj)
		{
			return this.stack.Contains(obj);
		}

		public int Count
		{
			get
			{
				return this.stack.Count;
			}
		}
	}
}
