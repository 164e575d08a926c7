/*
 * Represents a named call such as name[p1, p2] whose work is done by the function processor. On
 * each read or write the parameter nodes are evaluated in order, and the resulting list is handed
 * to the processor's Read or Write together with the name and the flags. The node holds no value
 * of its own, so the result comes from whichever processor handles the name.
 */
using System;
using System.Collections.Generic;

namespace torneTec.EIF.Action
{
    public class ActionFunction<T> : ActionBase<T> where T : ValueType
    {
        public readonly string Name;
        /// <summary>
        /// The constructor replaces the list from this initializer with the list it receives.
        /// </summary>
        public readonly IList<ActionBase<T>> Parameter = new List<ActionBase<T>>();

        /// <summary>
        /// When set, ToString with a format containing "s" returns this text instead of the
        /// expanded call.
        /// </summary>
        public string ActionStringShort;

        internal ActionFunction(string Name, IList<ActionBase<T>> Parameter)
        {
            this.Name = Name;
            this.Parameter = Parameter;
        }


        /// <summary>
        /// Parameters are evaluated first, then Write receives them along with the value to store;
        /// its bool result is returned unchanged.
        /// </summary>
        public override bool SetValue(IFunctionProcessor iFunctionProcessor, ValueType Value, Container.Container Flags)
        {
            List<ValueType> ValueParameter = new List<ValueType>();
            if (0 < Parameter.Count)
            {
                foreach (ActionBase<T> Action in Parameter)
                {
                    ValueType ActionValue = Action.GetValue(iFunctionProcessor,Flags);
                    ValueParameter.Add(ActionValue);
                }
            }
            return iFunctionProcessor.Write(iFunctionProcessor, Name, ValueParameter, Value, Flags);
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            ValueType Value = ValueType.Invalid;

            List<ValueType> ValueParameter = new List<ValueType>();
            if (0 < Parameter.Count)
            {
                foreach (ActionBase<T> Action in Parameter)
                {
                    ValueType ActionValue = Action.GetValue(iFunctionProcessor,Flags);
                    ValueParameter.Add(ActionValue);
                }
            }
            // The processor's bool result is ignored; the returned value is whatever Read stores
            // in the out parameter.
            iFunctionProcessor.Read(iFunctionProcessor, Name, ValueParameter, out Value, Flags); 

            return Value;
        }

        public override string ToString()
        {
            string Action = Name;

            string delimiter = "";

            // With no parameters only the bare name is printed, for example "x"; with two it
            // becomes "x[a, b]".
            if (0 < Parameter.Count)
            {
                Action = Action + "[";
                foreach (ActionBase<T> ParamAction in Parameter)
                {
                    Action = Action + delimiter + ParamAction.ToString();
                    delimiter = ", ";
                }
                Action = Action + "]";
            }

            return Action;
        }

        public override string ToString(string format)
        {
            if ( (null != this.ActionStringShort) && format.Contains("s") )
            {
                return this.ActionStringShort;
            }

            string Action = Name;

            string delimiter = "";

            if (0 < Parameter.Count)
            {
                Action = Action + "[";
                foreach (ActionBase<T> ParamAction in Parameter)
                {
                    Action = Action + delimiter + ParamAction.ToString(format);
                    delimiter = ", ";
                }
                Action = Action + "]";
            }

            return Action;
        }
    }
}
