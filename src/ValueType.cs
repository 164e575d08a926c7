/*
 * Defines a base value for expression arithmetic that carries two flags, validity and constness,
 * and leaves the payload and the real work to subclasses. Every operator checks validity first: an
 * invalid operand makes arithmetic and bitwise operators return that operand's GetFalse() result,
 * and makes comparisons return false. Otherwise the operator calls a protected virtual on the left
 * operand, and the subclass override computes the result. Overloads that take a plain number first
 * turn it into a value of the left operand's kind through New(Value1, long), then reuse the
 * two-value method.
 */
using System;

namespace torneTec.EIF.Action
{
    public class ValueType
    {
        /// <summary>
        /// Shared instance that is neither valid nor constant; it has no payload, so numeric
        /// conversions on it throw NotImplementedException.
        /// </summary>
        public static readonly ValueType Invalid = new ValueType(false, false);

        public bool ValueValid
        {
            get { return ValueValid_; }
        }

        public bool IsConstant
        {
            get { return IsConstant_; }
        }

        /// <summary>
        /// Both flags default to true, but every constructor overwrites them.
        /// </summary>
        private bool ValueValid_ = true;
        private bool IsConstant_ = true;

        protected ValueType(bool isValid, bool isConstant)
        {
            ValueValid_ = isValid;
            IsConstant_ = isConstant;
        }

        protected ValueType(ValueType ValueObject)
        {
            ValueValid_ = ValueObject.ValueValid_;
            IsConstant_ = ValueObject.IsConstant_;
        }

        /// <summary>
        /// Combines two operands: the result is valid only when both are, and constant only when
        /// both are, e.g. a constant plus a non-constant gives a non-constant.
        /// </summary>
        protected ValueType(ValueType Value1, ValueType Value2)
        {
            ValueValid_ = Value1.ValueValid_ && Value2.ValueValid_;
            IsConstant_ = Value1.IsConstant_ && Value2.IsConstant_;
        }

        /// <summary>
        /// Builds a value from a number that inherits Value1's flags; the int overloads of the
        /// arithmetic and comparison virtuals use it to lift a literal to the left operand's kind,
        /// widening the int to long on the way.
        /// </summary>
        public ValueType New(ValueType Value1, long Value)
        {
            bool isConstant = Value1.IsConstant;
            bool isValid = Value1.ValueValid;

            return New(Value, isValid, isConstant);
        }

        /// <summary>
        /// The result's flags are the AND of both operands' flags before the virtual factory is
        /// called.
        /// </summary>
        public ValueType New(ValueType Value1, ValueType Value2, ulong Value)
        {
            bool isConstant = Value1.IsConstant_ && Value2.IsConstant_;
            bool isValid = Value1.ValueValid_ && Value2.ValueValid_;

            return New(Value, isValid, isConstant);
        }

        public ValueType New(ValueType Value1, ValueType Value2, long Value)
        {
            bool isConstant = Value1.IsConstant_ && Value2.IsConstant_;
            bool isValid = Value1.ValueValid_ && Value2.ValueValid_;

            return New(Value, isValid, isConstant);
        }

        /// <summary>
        /// The base factories ignore their arguments and return an invalid, non-constant ValueType;
        /// a subclass overrides them to build its own kind.
        /// </summary>
        public virtual ValueType New(ulong Value, bool isValid, bool isConstant) { return new ValueType(false, false); }
        public virtual ValueType New(long Value, bool isValid, bool isConstant) { return new ValueType(false, false); }
        public virtual ValueType New(bool isValid, bool isConstant) { return new ValueType(false, false); }

        // for proposes we need it here...
        public virtual ValueType GetFalse() { return new ValueType(false, false); }

        /// <summary>
        /// Only a type argument of ulong or ValueTypeUInt64 yields a ValueTypeUInt64; any other T
        /// gives an invalid plain ValueType, e.g. New&lt;int&gt;(5, true, true) is invalid.
        /// </summary>
        public static ValueType New<T>(ulong Value, bool isValid, bool isConstant)
        {
            if ((typeof(T) == typeof(ulong)) || (typeof(T) == typeof(ValueTypeUInt64)))
                return new ValueTypeUInt64(Value, isValid, isConstant);

            return new ValueType(false, false);
        }

        // static operator stuff

        public static implicit operator bool(ValueType Value) { return Value.ValueValid; }

        /// <summary>
        /// Numeric conversions dispatch to the ToX virtuals and do not check validity; on a plain
        /// ValueType, such as the one the base GetFalse returns, they throw
        /// NotImplementedException.
        /// </summary>
        public static implicit operator ulong(ValueType Value) { return Value.ToUInt64(Value); }
        public static implicit operator long(ValueType Value) { return Value.ToInt64(Value); }
        public static implicit operator uint(ValueType Value) { return Value.ToUInt32(Value); }
        public static implicit operator int(ValueType Value) { return Value.ToInt32(Value); }
        public static implicit operator ushort(ValueType Value) { return Value.ToUInt16(Value); }
        public static implicit operator short(ValueType Value) { return Value.ToInt16(Value); }
        public static implicit operator byte(ValueType Value) { return Value.ToByte(Value); }
        public static implicit operator sbyte(ValueType Value) { return Value.ToSByte(Value); }

        /// <summary>
        /// Unary operators return GetFalse() for an invalid operand instead of calling the
        /// subclass, so Invert, Increment and Decrement only ever receive valid values.
        /// </summary>
        public static ValueType operator ~(ValueType Value1)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.Invert(Value1);
        }

        /// <summary>
        /// Tests validity only and does not touch the payload, so !x is true exactly when x is
        /// invalid.
        /// </summary>
        public static bool operator !(ValueType Value1)
        {
            return !Value1.ValueValid_;
        }

        public static ValueType operator ++(ValueType Value1)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.Increment(Value1);
        }

        public static ValueType operator --(ValueType Value1)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.Decrement(Value1);
        }


        // some math operators
        public static ValueType operator +(ValueType Value1, ValueType Value2)
        {
            // The left operand is checked first, so when both are invalid the left one's
            // GetFalse() supplies the result.
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            // Dispatch is on the left operand's runtime type; that override decides what right
            // operands it accepts.
            return Value1.Add(Value1, Value2);
        }

        /// <summary>
        /// The int overloads check only the left operand, since the number itself carries no
        /// validity flag.
        /// </summary>
        public static ValueType operator +(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.Add(Value1, Value2);
        }

        public static ValueType operator -(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            return Value1.Sub(Value1, Value2);
        }

        public static ValueType operator -(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.Sub(Value1, Value2);
        }

        public static ValueType operator *(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            return Value1.Mul(Value1, Value2);
        }

        public static ValueType operator *(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.Mul(Value1, Value2);
        }

        public static ValueType operator /(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            return Value1.Div(Value1, Value2);
        }

        public static ValueType operator /(ValueType Value1, int Value2)
        {
            // Uses operator !, which tests the same validity flag as the other overloads.
            if (!Value1)
                return Value1.GetFalse();

            return Value1.Div(Value1, Value2);
        }

        public static ValueType operator %(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            return Value1.Mod(Value1, Value2);
        }

        public static ValueType operator %(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.Mod(Value1, Value2);
        }

        // BITWISE

        public static ValueType operator &(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            return Value1.BitAnd(Value1, Value2);
        }

        /// <summary>
        /// The long and ulong overloads of &amp; let masks wider than an int be passed directly.
        /// </summary>
        public static ValueType operator &(ValueType Value1, long Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.BitAnd(Value1, Value2);
        }

        public static ValueType operator &(ValueType Value1, ulong Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.BitAnd(Value1, Value2);
        }

        public static ValueType operator |(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            return Value1.BitOr(Value1, Value2);
        }

        public static ValueType operator |(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.BitOr(Value1, Value2);
        }

        public static ValueType operator ^(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            if (!Value2.ValueValid_)
                return Value2.GetFalse();

            return Value1.BitExOr(Value1, Value2);
        }

        public static ValueType operator ^(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.BitExOr(Value1, Value2);
        }

        public static ValueType operator <<(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.BitShiftL(Value1, Value2);
        }

        public static ValueType operator >>(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return Value1.GetFalse();

            return Value1.BitShiftR(Value1, Value2);
        }

        // compare operators

        public static bool operator ==(ValueType Value1, ValueType Value2)
        {
            // Two null references compare equal and a single null compares unequal; after that, an
            // invalid operand makes == false.
            if ((Object)Value1 == null && (Object)Value2 == null) return true;
            if ((Object)Value1 == null || (Object)Value2 == null) return false;

            if (!Value1.ValueValid_)
                return false;

            if (!Value2.ValueValid_)
                return false;

            return Value1.CmpEq(Value1, Value2);
        }

        public static bool operator ==(ValueType Value1, int Value2)
        {
            // The int overloads of the comparisons do not check for null, so Value1 must be
            // non-null or a NullReferenceException follows.
            if (!Value1.ValueValid_)
                return false;

            return Value1.CmpEq(Value1, Value2);
        }

        public static bool operator !=(ValueType Value1, ValueType Value2)
        {
            if ((Object)Value1 == null && (Object)Value2 == null) return false;
            if ((Object)Value1 == null || (Object)Value2 == null) return true;

            // Invalid operands make != false as well, so for an invalid value both x == y and x !=
            // y are false.
            if (!Value1.ValueValid_)
                return false;

            if (!Value2.ValueValid_)
                return false;

            return Value1.CmpNEq(Value1, Value2);
        }

        public static bool operator !=(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            return Value1.CmpNEq(Value1, Value2);
        }

        public static bool operator <(ValueType Value1, ValueType Value2)
        {
            // Every ordering comparison is false when either side is invalid, so in that case none
            // of them is the negation of another.
            if (!Value1.ValueValid_)
                return false;

            if (!Value2.ValueValid_)
                return false;

            return Value1.Cmp1S2(Value1, Value2);
        }

        public static bool operator <(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            return Value1.Cmp1S2(Value1, Value2);
        }

        public static bool operator >(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            if (!Value2.ValueValid_)
                return false;

            return Value1.Cmp1B2(Value1, Value2);
        }

        public static bool operator >(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            return Value1.Cmp1B2(Value1, Value2);
        }

        public static bool operator <=(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            if (!Value2.ValueValid_)
                return false;

            return Value1.Cmp1SE2(Value1, Value2);
        }

        public static bool operator <=(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            return Value1.Cmp1SE2(Value1, Value2);
        }

        public static bool operator >=(ValueType Value1, ValueType Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            if (!Value2.ValueValid_)
                return false;

            return Value1.Cmp1BE2(Value1, Value2);
        }

        public static bool operator >=(ValueType Value1, int Value2)
        {
            if (!Value1.ValueValid_)
                return false;

            return Value1.Cmp1BE2(Value1, Value2);
        }

        // object function in c#

        public override int GetHashCode()
        {
            // The hash here comes from object identity; ValueTypeUInt64 replaces it with its
            // payload's hash.
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Goes through operator ==, so an invalid value is not Equals to itself. A
            // non-ValueType argument gives false.
            return (this == (obj as ValueType));
        }

        public override string ToString()
        {
            // The text is only the validity flag, "True" or "False"; ValueTypeUInt64 puts its
            // payload in front of it.
            return ValueValid_.ToString();
        }

        //
        // Virtual Stuff
        //
        protected virtual ValueType Invert(ValueType Value1) { throw new NotImplementedException(); }
        protected virtual ValueType LogicalNot(ValueType Value1) { throw new NotImplementedException(); }
        protected virtual ValueType Increment(ValueType Value1) { throw new NotImplementedException(); }
        protected virtual ValueType Decrement(ValueType Value1) { throw new NotImplementedException(); }
        protected virtual ValueType Add(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        /// <summary>
        /// Lifts the int to the left operand's kind via New(Value1, Value2), keeping Value1's
        /// flags, then reuses the two-value Add, e.g. x + 3 becomes Add(x, New(x, 3)). Sub, Mul,
        /// Div, Mod, BitOr, BitExOr and the int comparisons below follow the same pattern.
        /// </summary>
        protected virtual ValueType Add(ValueType Value1, int Value2)
        {
            return Add(Value1, Value1.New(Value1, Value2));
        }

        protected virtual ValueType Sub(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual ValueType Sub(ValueType Value1, int Value2)
        {
            return Sub(Value1, Value1.New(Value1, Value2));
        }

        protected virtual ValueType Mul(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual ValueType Mul(ValueType Value1, int Value2)
        {
            return Mul(Value1, Value1.New(Value1, Value2));
        }

        protected virtual ValueType Div(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual ValueType Div(ValueType Value1, int Value2)
        {
            return Div(Value1, Value1.New(Value1, Value2));
        }

        protected virtual ValueType Mod(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual ValueType Mod(ValueType Value1, int Value2)
        {
            return Mod(Value1, Value1.New(Value1, Value2));
        }

        protected virtual ValueType BitAnd(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual ValueType BitAnd(ValueType Value1, long Value2)
        {
            return BitAnd(Value1, Value1.New(Value1, Value2));
        }

        /// <summary>
        /// The ulong mask is cast to long, which under the default unchecked conversion keeps its
        /// bits, e.g. 0xFFFFFFFFFFFFFFFF becomes -1.
        /// </summary>
        protected virtual ValueType BitAnd(ValueType Value1, ulong Value2)
        {
            return BitAnd(Value1, Value1.New(Value1, (long)Value2));
        }

        protected virtual ValueType BitOr(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual ValueType BitOr(ValueType Value1, int Value2)
        {
            return BitOr(Value1, Value1.New(Value1, Value2));
        }

        protected virtual ValueType BitExOr(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual ValueType BitExOr(ValueType Value1, int Value2)
        {
            return BitExOr(Value1, Value1.New(Value1, Value2));
        }

        /// <summary>
        /// Shifts take a bare count with no conversion to a value; the override applies the count
        /// as given.
        /// </summary>
        protected virtual ValueType BitShiftL(ValueType Value1, int count) { throw new NotImplementedException(); }
        protected virtual ValueType BitShiftR(ValueType Value1, int count) { throw new NotImplementedException(); }

        protected virtual bool CmpEq(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual bool CmpEq(ValueType Value1, int Value2)
        {
            return CmpEq(Value1, Value1.New(Value1, Value2));
        }

        /// <summary>
        /// By default, inequality is the negation of CmpEq; a subclass may define its own, as
        /// ValueTypeUInt64 does.
        /// </summary>
        protected virtual bool CmpNEq(ValueType Value1, ValueType Value2) { return !CmpEq(Value1, Value2); }

        protected virtual bool CmpNEq(ValueType Value1, int Value2)
        {
            return CmpNEq(Value1, Value1.New(Value1, Value2));
        }

        protected virtual bool Cmp1B2(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual bool Cmp1B2(ValueType Value1, int Value2)
        {
            return Cmp1B2(Value1, Value1.New(Value1, Value2));
        }

        protected virtual bool Cmp1BE2(ValueType Value1, ValueType Value2) { throw new NotImplementedException(); }

        protected virtual bool Cmp1BE2(ValueType Value1, int Value2)
        {
            return Cmp1BE2(Value1, Value1.New(Value1, Value2));
        }

        /// <summary>
        /// By default, &lt; and &lt;= are derived by negation: x &lt; y as !(x &gt;= y) and x &lt;=
        /// y as !(x &gt; y).
        /// </summary>
        protected virtual bool Cmp1S2(ValueType Value1, ValueType Value2) { return !Cmp1BE2(Value1, Value2); }

        protected virtual bool Cmp1S2(ValueType Value1, int Value2)
        {
            // The int form negates the int form of Cmp1BE2, which lifts the number and calls the
            // two-value Cmp1BE2. So x < 3 never reaches a subclass's own two-value Cmp1S2
            // override.
            return !Cmp1BE2(Value1, Value2);
        }

        protected virtual bool Cmp1SE2(ValueType Value1, ValueType Value2) { return !Cmp1B2(Value1, Value2); }

        protected virtual bool Cmp1SE2(ValueType Value1, int Value2)
        {
            return !Cmp1B2(Value1, Value2);
        }

        /// <summary>
        /// Conversion hooks behind the implicit operators; each subclass decides how its payload is
        /// narrowed.
        /// </summary>
        protected virtual ulong ToUInt64(ValueType Value) { throw new NotImplementedException(); }
        protected virtual long ToInt64(ValueType Value) { throw new NotImplementedException(); }
        protected virtual uint ToUInt32(ValueType Value) { throw new NotImplementedException(); }
        protected virtual int ToInt32(ValueType Value) { throw new NotImplementedException(); }
        protected virtual ushort ToUInt16(ValueType Value) { throw new NotImplementedException(); }
        protected virtual short ToInt16(ValueType Value) { throw new NotImplementedException(); }
        protected virtual byte ToByte(ValueType Value) { throw new NotImplementedException(); }
        protected virtual sbyte ToSByte(ValueType Value) { throw new NotImplementedException(); }
        protected virtual ValueType ToValueType(ValueType Value) { return Value; }
    }  
}
