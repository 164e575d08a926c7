/*
 * Chains several function processors behind one interface. A read or write by name is offered to
 * each processor in turn until one accepts it. The processor that accepted is remembered for that
 * name, and later calls go straight to it. Reads and writes share this one cache, so whichever
 * operation first resolves a name fixes the processor for both.
 */
using System;
using System.Collections.Generic;

namespace torneTec.EIF.Action
{
    public class FunctionProcessorConcatenate : FunctionProcessorBase
    {
        protected IEnumerable<IFunctionProcessor> iFunctionProcessorList;
        /// <summary>
        /// Name-to-processor cache, filled lazily by Read and Write; no code here removes entries.
        /// </summary>
        protected Dictionary<string, IFunctionProcessor> iFunctionProcessorReference = new Dictionary<string, IFunctionProcessor>();

        public FunctionProcessorConcatenate(IEnumerable<IFunctionProcessor> IFunctionProcessorList)
        {
            // The enumerable is stored as given and enumerated again on every uncached call; null
            // entries are not filtered by this constructor.
            iFunctionProcessorList = IFunctionProcessorList;
        }

        public FunctionProcessorConcatenate(params IFunctionProcessor[] IFunctionProcessorList)
        {
            List<IFunctionProcessor> FunctionProcessorList = new List<IFunctionProcessor>();
            foreach( IFunctionProcessor iFunctionProcessor in IFunctionProcessorList )
            {
                // Null entries are skipped so the later loops never call through null.
                if (null != iFunctionProcessor)
                {
                    FunctionProcessorList.Add(iFunctionProcessor);
                }
            }
            this.iFunctionProcessorList = FunctionProcessorList;
        }

        public override bool Write(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, ValueType Value, Container.Container Flags)
        {
            if (true == iFunctionProcessorReference.ContainsKey(Name))
            {
                return iFunctionProcessorReference[Name].Write(iFunctionProcessor, Name, Parameter, Value, Flags);
            }

            foreach (IFunctionProcessor iFunctionProcessorNext in iFunctionProcessorList)
            {
                // The first processor that returns true wins, and the processors after it are not
                // asked.
                if (true == iFunctionProcessorNext.Write(iFunctionProcessor, Name, Parameter, Value, Flags))
                {
                    iFunctionProcessorReference.Add(Name, iFunctionProcessorNext);
                    return true;
                }
            }
            return false;
        }

        public override bool Read(IFunctionProcessor iFunctionProcessor, string Name, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
        {
            if (true == iFunctionProcessorReference.ContainsKey(Name))
            {
                return iFunctionProcessorReference[Name].Read(iFunctionProcessor, Name, Parameter, out Value, Flags);
            }

            foreach ( IFunctionProcessor iFunctionProcessorNext in iFunctionProcessorList )
            {
                if (true == iFunctionProcessorNext.Read(iFunctionProcessor, Name, Parameter, out Value, Flags))
                {
                    iFunctionProcessorReference.Add(Name,iFunctionProcessorNext);
                    return true;
                }
            }
            // When no processor accepts the name, the out value is Invalid and nothing is cached,
            // so the next call searches the whole list again.
            Value = ValueType.Invalid;
            return false;
        }
    }
}
