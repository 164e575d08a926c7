/*
 * Chains several function processors. Read and Write try each one in enumeration order and stop at
 * the first that reports true, so this class's own registration tables are never consulted.
 */
using System.Collections.Generic;
using System;
using torneTec.EIF;
using torneTec.EIF.Action;
using torneTec.EIF.Container;



namespace torneTec.EIF.Action
{
	public class FunctionProcessorConcatenate2 : FunctionProcessor
	{
		protected IEnumerable<IFFunctionProcessor> iFunctionProcessorList;

		public FunctionProcessorConcatenate2(IEnumerable<IFFunctionProcessor> IFunctionProcessorList)
		{
			iFunctionProcessorList = IFunctionProcessorList;
		}

		public override bool Write(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, Action expression)
		{
			// The outer iFunctionProcessor is passed on unchanged, so every processor gets the
			// same caller context. An empty list yields false.
			foreach(IFFunctionProcessor FuncProc in iFunctionProcessorList)
			{
				if(FuncProc.Write(iFunctionProcessor, action, flags, expression))
					return true;
			}
			return false;
		}

		public override bool Read(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression)
		{
			foreach (IFFunctionProcessor FuncProc in iFunctionProcessorList)
			{
				if (FuncProc.Read(iFunctionProcessor, action, flags, out expression))
					return true;
			}
			// Reached only when no processor returned true, so expression is null rather than
			// whatever the last one left.
			expression = null;
			return false;
		}
	}
}
