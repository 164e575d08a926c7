/*
 * Dispatches reads and writes on an Action to delegates stored under its ActionString, with one
 * table for reads and one for writes. Subclasses fill the tables by overriding RegisterFunctions,
 * which the constructor runs. Callers then go through Read or Write, and a name with no delegate
 * yields false.
 */
using System.Collections.Generic;
using System;
using torneTec.EIF;
using torneTec.EIF.Action;
using torneTec.EIF.Container;



namespace torneTec.EIF.Action
{
	public class FunctionProcessor : IFFunctionProcessor
	{
		protected delegate bool FUNCRead(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression);
		protected delegate bool FUNCWrite(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, Action expression);
		private Dictionary<string, FUNCWrite> WriteFunctions = new Dictionary<string, FUNCWrite>();
		private Dictionary<string, FUNCRead> ReadFunctions = new Dictionary<string, FUNCRead>();

		/// <summary>
		/// Because the call is virtual, an override runs before the derived constructor's body, so
		/// it cannot rely on fields that body sets.
		/// </summary>
		protected FunctionProcessor()
		{
			RegisterFunctions();
		}

		/// <summary>
		/// False covers both an unregistered ActionString and a delegate that returned false. The
		/// lookup is case-sensitive.
		/// </summary>
		public virtual bool Write(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, Action expression)
		{
			return WriteFunctions.ContainsKey(action.ActionString) && WriteFunctions[action.ActionString](iFunctionProcessor, action, flags, expression);
		}

		public virtual bool Read(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression)
		{
			if (ReadFunctions.ContainsKey(action.ActionString))
				return ReadFunctions[action.ActionString](iFunctionProcessor, action, flags, out expression);
			else
			{
				expression = null;
				return false;
			}
		}

		protected virtual void RegisterFunctions()
		{
		}

		/// <summary>
		/// The first registration for a name wins, and a later one is refused with false rather
		/// than replacing it.
		/// </summary>
		protected bool RegisterReadFunction(string action, FUNCRead function)
		{
			if (ReadFunctions.ContainsKey(action))
				return false;
			ReadFunctions.Add(action, function);
			return true;
		}
		protected bool RegisterWriteFunction(string action, FUNCWrite function)
		{
			if (WriteFunctions.ContainsKey(action))
				return false;
			WriteFunctions.Add(action, function);
			return true;
		}
		/// <summary>
		/// An empty list passes, and one action whose ValueValid is false fails the whole list.
		/// </summary>
		protected static bool CheckParams(List<Action> actions)
		{
			foreach (Action a in actions)
			{
				if (!a.ValueValid)
				{
					return false;
				}
			}
			return true;
		}
	}
}
