/*
 * Two contracts for resolving names: IFunctionProcessor reads and writes named values given a
 * parameter list and a Container of flags, while IFFunctionProcessor exchanges whole Action nodes,
 * the form Action's Read and Write calls use.
 */
using System;
using System.Collections.Generic;
using torneTec.EIF.Container;

namespace torneTec.EIF.Action
{
    public interface IFunctionProcessor
    {
        bool Write(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, ValueType Value, Container.Container Flags);
        bool Read(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags);
    }

    public interface IFFunctionProcessor
    {
        bool Write(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, Action expression);
        bool Read(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression);
    }
}
