/*
 * Models an assignment: evaluating it reads the source expression, writes that value into the sink
 * through the sink's SetValue, and returns the same value, so an assignment can sit inside a
 * larger expression.
 */
using System;

namespace torneTec.EIF.Action
{
    public class ActionAssociation<T> : ActionBase<T> where T : ValueType
    {
        public readonly ActionBase<T> Sink;
        public readonly ActionBase<T> Source;

        internal ActionAssociation(ActionBase<T> Sink, ActionBase<T> Source)
        {
            this.Sink = Sink;
            this.Source = Source;
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            ValueType Value = this.Source.GetValue(iFunctionProcessor, Flags);
            this.Sink.SetValue(iFunctionProcessor, Value, Flags);
            return Value;
        }

        public override string ToString()
        {
            // Prints as "sink = source", for example "a = 5".
            return this.Sink.ToString() + " = " + this.Source.ToString();
        }

        public override string ToString(string format)
        {
            return this.Sink.ToString(format) + " = " + this.Source.ToString(format);
        }
    }
}
