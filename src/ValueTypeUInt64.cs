/*
 * Holds a 64-bit integer payload alongside the validity and constness flags, and supplies
 * ValueType's arithmetic, bitwise, comparison and conversion hooks. Unsigned values can be passed
 * in, but the payload is stored as a signed long with unsigned inputs reinterpreted bit for bit.
 * Comparisons, division, modulo and right shift therefore act on signed numbers. Binary operations
 * produce new instances whose flags are the AND of both operands' flags. Unary operations, shifts
 * and the long and ulong masks copy only the left operand's flags.
 */
using System;

namespace torneTec.EIF.Action
{
    public class ValueTypeUInt64 : ValueType
    {
        /// <summary>
        /// Signed storage: a ulong of 0xFFFFFFFFFFFFFFFF is kept as -1 and so compares less than 0.
        /// </summary>
        private Int64 Value_;

        public Int64 Value
        {
            get { return Value_; }
        }

        /// <summary>
        /// The public constructors create valid, constant values unless flags are passed in.
        /// </summary>
        public ValueTypeUInt64(UInt64 Value) : base(true, true) { Value_ = (Int64)Value; }
        public ValueTypeUInt64(Int64 Value) : base(true, true) { Value_ = Value; }
        public ValueTypeUInt64(UInt64 Value, bool isValid, bool isConstant) : base(isValid, isConstant) { Value_ = (Int64)Value; }
        public ValueTypeUInt64(Int64 Value, bool isValid, bool isConstant): base(isValid, isConstant) { Value_ = Value; }
        public ValueTypeUInt64(ValueTypeUInt64 Value) : base(Value) { Value_ = Value.Value_; }
        /// <summary>
        /// The private constructors either copy flags from one operand or combine two operands'
        /// flags through the base constructors; the operator overrides use them to build their
        /// results.
        /// </summary>
        private ValueTypeUInt64(ValueTypeUInt64 ValueObject, UInt64 ValueNew) : base(ValueObject) { Value_ = (Int64)ValueNew; }
        private ValueTypeUInt64(ValueTypeUInt64 ValueObject, Int64 ValueNew) : base(ValueObject) { Value_ = ValueNew; }
        private ValueTypeUInt64( ValueTypeUInt64 Value1, ValueTypeUInt64 Value2, UInt64 Value) : base(Value1, Value2) { Value_ = (Int64)Value; }
        private ValueTypeUInt64(ValueTypeUInt64 Value1, ValueTypeUInt64 Value2, Int64 Value): base(Value1, Value2) { Value_ = Value; }

        /// <summary>
        /// Keeps the current payload and replaces only the flags.
        /// </summary>
        public override ValueType New(bool isValid, bool isConstant)
        {
            return new ValueTypeUInt64(Value, isValid, isConstant);
        }

        public override ValueType New(ulong Value, bool isValid, bool isConstant)
        {
            return new ValueTypeUInt64(Value, isValid, isConstant);
        }

        /// <summary>
        /// The long is cast to ulong and back to long by the constructor, so its bits survive, e.g.
        /// -1 stays -1.
        /// </summary>
        public override ValueType New(long Value, bool isValid, bool isConstant)
        {
            return new ValueTypeUInt64((ulong)Value, isValid, isConstant);
        }

        /// <summary>
        /// Each override casts its operands to ValueTypeUInt64, so an operand of another ValueType
        /// subclass throws InvalidCastException.
        /// </summary>
        protected override ValueType Invert(ValueType Value1)
        {
            ValueTypeUInt64 tmp = (ValueTypeUInt64)Value1;

            return new ValueTypeUInt64(tmp, ~tmp.Value_);
        }

        protected override ValueType Increment(ValueType Value1)
        {
            ValueTypeUInt64 tmp = (ValueTypeUInt64)Value1;

            // Under the default unchecked context, long arithmetic wraps, e.g. incrementing
            // long.MaxValue gives long.MinValue.
            return new ValueTypeUInt64(tmp, tmp.Value_ + 1);
        }

        protected override ValueType Decrement(ValueType Value1)
        {
            ValueTypeUInt64 tmp = (ValueTypeUInt64)Value1;

            return new ValueTypeUInt64(tmp, tmp.Value_ - 1);
        }

        protected override ValueType Add(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ + ((ValueTypeUInt64)Value2).Value_);
        }

        protected override ValueType Sub(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ - ((ValueTypeUInt64)Value2).Value_);
        }

        protected override ValueType Mul(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ * ((ValueTypeUInt64)Value2).Value_);
        }

        /// <summary>
        /// Division and modulo are signed and truncate toward zero, e.g. -7 / 2 is -3 and -7 % 2 is
        /// -1; a zero divisor throws DivideByZeroException.
        /// </summary>
        protected override ValueType Div(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ / ((ValueTypeUInt64)Value2).Value_);
        }

        protected override ValueType Mod(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ % ((ValueTypeUInt64)Value2).Value_);
        }

        protected override ValueType BitOr(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ | ((ValueTypeUInt64)Value2).Value_);
        }

        protected override ValueType BitAnd(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ & ((ValueTypeUInt64)Value2).Value_);
        }

        /// <summary>
        /// Masks the payload, reinterpreted as ulong, and stores the result back as a long; the
        /// result copies only Value1's flags.
        /// </summary>
        protected override ValueType BitAnd(ValueType Value1, ulong Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1,
                (UInt64)((ValueTypeUInt64)Value1).Value_ & Value2);
        }

        protected override ValueType BitAnd(ValueType Value1, long Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1,
                ((ValueTypeUInt64)Value1).Value_ & Value2);
        }

        protected override ValueType BitExOr(ValueType Value1, ValueType Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1, (ValueTypeUInt64)Value2,
                ((ValueTypeUInt64)Value1).Value_ ^ ((ValueTypeUInt64)Value2).Value_);
        }

        /// <summary>
        /// As with any C# long shift, only the low 6 bits of the count are used, so a count of 64
        /// leaves the value unchanged.
        /// </summary>
        protected override ValueType BitShiftL(ValueType Value1, Int32 Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1,
                ((ValueTypeUInt64)Value1).Value_ << Value2);
        }

        /// <summary>
        /// Right shift is arithmetic on the signed payload, so the top bit is copied in rather than
        /// zeroed, e.g. -8 &gt;&gt; 1 is -4.
        /// </summary>
        protected override ValueType BitShiftR(ValueType Value1, Int32 Value2)
        {
            return new ValueTypeUInt64((ValueTypeUInt64)Value1,
                ((ValueTypeUInt64)Value1).Value_ >> Value2);
        }

        /// <summary>
        /// The comparison overrides repeat the validity check, so they return false for an invalid
        /// operand whichever path reaches them.
        /// </summary>
        protected override bool CmpEq(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid || !Value2.ValueValid)
                return false;

            if (((ValueTypeUInt64)Value1).Value != ((ValueTypeUInt64)Value2).Value)
                return false;

            return true;
        }

        /// <summary>
        /// Unlike the base default, this is not !CmpEq: an invalid operand makes both of them
        /// false.
        /// </summary>
        protected override bool CmpNEq(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid || !Value2.ValueValid)
                return false;

            if (((ValueTypeUInt64)Value1).Value == ((ValueTypeUInt64)Value2).Value)
                return false;

            return true;
        }

        protected override bool Cmp1B2(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid || !Value2.ValueValid)
                return false;

            if (((ValueTypeUInt64)Value1).Value <= ((ValueTypeUInt64)Value2).Value)
                return false;

            return true;
        }

        protected override bool Cmp1S2(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid || !Value2.ValueValid)
                return false;

            if (((ValueTypeUInt64)Value1).Value >= ((ValueTypeUInt64)Value2).Value)
                return false;

            return true;
        }

        protected override bool Cmp1BE2(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid || !Value2.ValueValid)
                return false;

            if (((ValueTypeUInt64)Value1).Value < ((ValueTypeUInt64)Value2).Value)
                return false;

            return true;
        }

        protected override bool Cmp1SE2(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid || !Value2.ValueValid)
                return false;

            if (((ValueTypeUInt64)Value1).Value > ((ValueTypeUInt64)Value2).Value)
                return false;

            return true;
        }

        // typecast

        protected override ulong ToUInt64(ValueType Value) { return (UInt64)((ValueTypeUInt64)Value).Value; }
        /// <summary>
        /// Narrowing conversions keep the low bits under default unchecked casts, e.g. a payload of
        /// 0x100000001 gives 1 as both int and byte, and a payload of -1 gives uint.MaxValue and
        /// byte 255.
        /// </summary>
        protected override long ToInt64(ValueType Value) { return ((ValueTypeUInt64)Value).Value; }
        protected override uint ToUInt32(ValueType Value) { return (UInt32)((ValueTypeUInt64)Value).Value; }
        protected override int ToInt32(ValueType Value) { return (Int32)((ValueTypeUInt64)Value).Value; }
        protected override ushort ToUInt16(ValueType Value) { return (UInt16)((ValueTypeUInt64)Value).Value; }
        protected override short ToInt16(ValueType Value) { return (Int16)((ValueTypeUInt64)Value).Value; }
        protected override byte ToByte(ValueType Value) { return (Byte)((ValueTypeUInt64)Value).Value; }
        protected override sbyte ToSByte(ValueType Value) { return (SByte)((ValueTypeUInt64)Value).Value; }

        // object function in c#

        public override int GetHashCode()
        {
            // Hashes the payload alone, so values that differ only in their flags hash equally.
            return this.Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // An argument that is not a ValueTypeUInt64 gives false.
            return (this == (obj as ValueTypeUInt64));
        }

        public override string ToString()
        {
            // Writes the payload in hex, which for negatives is its two's complement, then the
            // validity flag, e.g. a valid 255 gives "FF-->True" and a valid -1 gives
            // "FFFFFFFFFFFFFFFF-->True".
            return this.Value.ToString("X") + "-->" + base.ToString();
        }
    }
}
