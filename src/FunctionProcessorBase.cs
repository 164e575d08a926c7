/*
 * Maps a function name to read and write delegates that take a list of ValueType parameters and a
 * flags container, and dispatches Read and Write calls by that name. Unlike FunctionProcessor, its
 * constructor runs no registration hook, so a subclass registers its functions from its own
 * constructor before use.
 */
using System.Collections.Generic;
using System;
using torneTec.EIF;
using torneTec.EIF.Action;
using torneTec.EIF.Container;


namespace torneTec.EIF.Action
{
	public class FunctionProcessorBase : IFunctionProcessor
	{

		private Dictionary<string, FUNCWrite> WriteFunctions = new Dictionary<string, FUNCWrite>();
		private Dictionary<string, FUNCRead> ReadFunctions = new Dictionary<string, FUNCRead>();

		protected FunctionProcessorBase() { }

		#region IFunctionProcessor Members

		public virtual bool Write(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, ValueType Value, Container.Container Flags)
		{
			return WriteFunctions.ContainsKey(Name) && WriteFunctions[Name](iFunctionProcessor, Parameter, Value, Flags);
		}

		/// <summary>
		/// When no delegate matches, Value is still set, to ValueType.Invalid, alongside the false
		/// result.
		/// </summary>
		public virtual bool Read(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (ReadFunctions.ContainsKey(Name))
				return ReadFunctions[Name](iFunctionProcessor, Parameter, out Value, Flags);
			else
			{
				Value = ValueType.Invalid;
				return false;
			}
		}

		protected delegate bool FUNCRead(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags);
		protected delegate bool FUNCWrite(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, ValueType Value, Container.Container Flags);

		/// <summary>
		/// A duplicate name is refused with false and the first delegate stays. Names compare
		/// case-sensitively, so "Rev" and "rev" would be separate entries.
		/// </summary>
		protected bool RegisterReadFunction(string Name, FUNCRead Function)
		{
			if (ReadFunctions.ContainsKey(Name))
				return false;
			ReadFunctions.Add(Name, Function);
			return true;
		}
		protected bool RegisterWriteFunction(string Name, FUNCWrite Function)
		{
			if (WriteFunctions.ContainsKey(Name))
				return false;
			WriteFunctions.Add(Name, Function);
			return true;
		}
		/// <summary>
		/// Returns true for an empty list and false as soon as one parameter is not ValueValid.
		/// </summary>
		protected static bool CheckParams(IList<ValueType> Parameter)
		{
			foreach (ValueType p in Parameter)
			{
				if (!p.ValueValid)
				{
					return false;
				}
			}
			return true;
		}

		#endregion
	}
}
