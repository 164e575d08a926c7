/*
 * Extends the base processor with four read-only bit functions. Each wrapper checks its argument
 * count, then evaluates the arguments in order and stops at the first one whose value is unknown;
 * in that case, or on a wrong count, it fails with a null expression. Otherwise a helper computes
 * a long, which is wrapped in a new Action.
 */
using System;
using System.Linq;

namespace torneTec.EIF.Action
{
    public class FunctionProcessorStandard2 : FunctionProcessor
    {
        public FunctionProcessorStandard2()
        {
        }

        protected override void RegisterFunctions()
        {
            // The base registrations run first, so the standard set stays available alongside
            // these four names.
            base.RegisterFunctions();
            RegisterReadFunction("rev", new FUNCRead(GetReverseOrder));   // rev[<value>,<bit>]
            RegisterReadFunction("bit", new FUNCRead(GetBits));           // bit[<value>,<bit_from>,<bit_to>]
            RegisterReadFunction("sgn", new FUNCRead(GetSignExtend));     // sgn[<value>,<size_in_bit>]
            RegisterReadFunction("rng", new FUNCRead(GetRange));          // rng[<value>,<min>,<max>]
        }

        private static bool GetReverseOrder(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression)
        {
            // Exactly two arguments are required; any other count fails before anything is
            // evaluated.
            if (2 != action.Slaves.Count)
            {
                expression = null;
                return false;
            }
            bool isValueKnown = true;
            long value = 0;
            long bit = 0;

            // isValueKnown starts true, so the first argument is always evaluated; each later step
            // runs only if every earlier one was known.
            if (true == isValueKnown)
            {
                value = action.Slaves[0].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (true == isValueKnown)
            {
                bit = action.Slaves[1].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (false == isValueKnown)
            {
                expression = null;
                return false;
            }

            expression = new Action(GetReverseOrder(value, bit));
            return true;
        }

        /// <summary>
        /// Takes the low bit-count bits of value and returns them in reverse order, and bits above
        /// that count are dropped. Example: value 13 (1101) with bit 4 gives 11 (1011).
        /// </summary>
        private static long GetReverseOrder(long value, long bit)
        {
            long Value = 0;
            uint Mask = 1;
            for (; 0 < bit; bit--)
            {
                Value = Value << 1;
                // Mask picks the current lowest bit, which is appended on the right of the result
                // before value moves down one place.
                Value = Value | (value & Mask);
                value = value >> 1;
            }

            return Value;
        }

        private bool GetBits(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression)
        {
            if (3 != action.Slaves.Count)
            {
                expression = null;
                return false;
            }
            long value = 0;
            long Bit_From = 0;
            long Bit_To = 0;
            bool isValueKnown = true;

            if (true == isValueKnown)
            {
                value = action.Slaves[0].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (true == isValueKnown)
            {
                Bit_From = action.Slaves[1].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (true == isValueKnown)
            {
                Bit_To = action.Slaves[2].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (false == isValueKnown)
            {
                expression = null;
                return false;
            }

            expression = new Action(GetBits(value, Bit_From, Bit_To));
            return true;
        }

        /// <summary>
        /// Extracts the inclusive bit field between the two positions, swapping them if the higher
        /// one comes first; value 0xF0 with positions 4 and 7, or 7 and 4, gives 15.
        /// </summary>
        private long GetBits(long value, long bitFrom, long bitTo)
        {
            if (bitFrom > bitTo)
            {
                long hold = bitTo;
                bitTo = bitFrom;
                bitFrom = hold;
            }
            uint NoOfBits = (uint)(bitTo - bitFrom +1);

            long Mask = 0;
            uint Shift = 0;
            // Builds a mask of NoOfBits ones; 4 ones gives 0xF.
            for (Shift = 0; Shift < NoOfBits; Shift++)
            {
                Mask <<= 1;
                Mask |= 1;
            }
            // Shifts the field down to bit 0 one step at a time.
            for (Shift = 0; Shift < bitFrom; Shift++)
            {
                value >>= 1;
            }

            return (value & Mask);
        }

        private bool GetSignExtend(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression)
        {
            if (2 != action.Slaves.Count)
            {
                expression = null;
                return false;
            }
            bool isValueKnown = true;
            long value = 0;
            long bit = 0;

            if (true == isValueKnown)
            {
                value = action.Slaves[0].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (true == isValueKnown)
            {
                bit = action.Slaves[1].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (false == isValueKnown)
            {
                expression = null;
                return false;
            }

            // Sizes outside 0 to 64 fail here and are never passed to SignExtend.
            if (bit < 0 || bit > 64)
            {
                expression = null;
                return false;
            }

            expression = new Action(SignExtend(value, (uint)bit));
            return true;
        }


        /// <summary>
        /// Treats bit noofbits-1 as the sign. When that bit is clear, only the bits below it are
        /// kept; when it is set, all higher bits become 1. Examples: 0xFF with 8 gives -1, and 0x7F
        /// with 8 gives 127.
        /// </summary>
        private long SignExtend(long value, uint noofbits)
        {
            long SignBit = unchecked((long)(1UL << (int)(noofbits - 1)));
            long Mask = unchecked(SignBit-1);

            if ( 0 == (value & SignBit) )
            {
                return (value & Mask);
            }
            else
            {
                return (-1L & ~Mask) | (value & Mask);
            }
        }




        /// <summary>
        /// Takes three arguments: the value, then the lower bound, then the upper bound, evaluated
        /// in that order.
        /// </summary>
        private bool GetRange(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression)
        {
            if (3 != action.Slaves.Count)
            {
                expression = null;
                return false;
            }
            long value = 0;
            long min = 0;
            long max = 0;
            bool isValueKnown = true;

            if (true == isValueKnown)
            {
                value = action.Slaves[0].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (true == isValueKnown)
            {
                min = action.Slaves[1].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (true == isValueKnown)
            {
                max = action.Slaves[2].GetValue(iFunctionProcessor, flags, out isValueKnown);
            }

            if (false == isValueKnown)
            {
                expression = null;
                return false;
            }

            expression = new Action(Range(value, min, max));
            return true;
        }

        /// <summary>
        /// Clamps value into min..max: a value below min gives min and a value above max gives max;
        /// rng[15,0,10] gives 10 and rng[-3,0,10] gives 0.
        /// </summary>
        private long Range(long value, long min, long max)
        {
            if( (min > value) || (max < value) )
            {
                if( value >= min )
                {
                    return max;
                }
                else
                {
                    return min;
                }
            }
            return value;
        }






    }
}
