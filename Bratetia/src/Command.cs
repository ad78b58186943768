/*
 * Global undo/redo history shared by every Command. Calling the base Execute records a command on
 * the undo stack and clears the redo stack, except while UnDo or ReDo is replaying. UnDo pops a
 * command, runs Execute on it again and moves it to the redo stack; ReDo does the reverse.
 */
using System.Collections;
using NSpring.Logging;

namespace Bratetia
{
	public class Command
	{
		public virtual void Execute()
		{
			if (! unDoingReDoing) 
			{
				// A new action makes any previously undone commands unreachable, so the redo stack
				// is cleared.
				unDoStack.Push(this);
				reDoStack.Clear();
			}
		}

		public static bool CanReDo
		{
			get{return reDoStack.Count > 0 ;}
		}

		public static bool CanUnDo
		{
			get{return unDoStack.Count > 0 ;}
		}


		static bool unDoingReDoing = false;

		public static void UnDo()
		{
			if (CanUnDo)
			{
				// Without this flag, the replayed command's base Execute would push it back onto
				// the undo stack and wipe redo.
				unDoingReDoing = true;
				Command c = unDoStack.Pop();
				c.Execute();
				reDoStack.Push(c);
				unDoingReDoing = false;
			}
		}

		public static void ReDo()
		{
			if (CanReDo)
			{
				unDoingReDoing = true;
				Command c = reDoStack.Pop();
				c.Execute();
				unDoStack.Push(c);
				unDoingReDoing = false;
			}
		}

		// STACKS
		readonly static CommandBaseStack unDoStack = new CommandBaseStack();
		readonly static CommandBaseStack reDoStack = new CommandBaseStack();

	}
	internal class CommandBaseStack
	{
		readonly Stack				stack = new Stack(100);
		public int Count
		{
			get { return stack.Count; }
		}
		public void Clear()
		{
			stack.Clear();
		}
		public Command Peek()
		{
			return (Command)stack.Peek();
		}
		public Command Pop()
		{
			return (Command)stack.Pop();
		}
		public void Push(Command cmd)
		{
			stack.Push(cmd);
		}
	}

}
