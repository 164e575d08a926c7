/*
 * Holds a literal that is parsed once in the constructor; evaluation ignores the processor and the
 * flags and always returns that parsed value.
 */
using System;


namespace torneTec.EIF.Action
{
    public class ActionValue<T> : ActionBase<T> where T : ValueType
    {
        public readonly ValueType Value;
        private readonly string ValueString;

        internal ActionValue(string Action)
        {
            ValueString = Action.Trim();
            // Only ValueTypeUInt64 literals are parsed; for any other T the value is Invalid,
            // while the text is still kept for printing.
            if( typeof(T) == typeof(ValueTypeUInt64) ) 
            { 
                // A "0x" prefix selects hex, so "0x1F" gives 31; any other text is parsed as a
                // decimal integer, and text that cannot be parsed makes UInt64.Parse throw.
                if ( ValueString.StartsWith("0x") ) 
                {
                    Value = ValueType.New<T>(UInt64.Parse(ValueString.Substring(2),System.Globalization.NumberStyles.HexNumber), true, true);
                } 
                else 
                {
                    Value = ValueType.New<T>(UInt64.Parse(Action, System.Globalization.NumberStyles.Integer), true, true);
                }
            }
            else
            {
                Value = ValueType.Invalid;
            }
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            return Value;
        }


        public override string ToString()
        {
            return ValueString;
        }

        public override string ToString(string format)
        {
            return ValueString;
        }
    }
}
