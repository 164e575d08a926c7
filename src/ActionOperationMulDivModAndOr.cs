/*
 * Binary nodes of the typed expression tree for multiply, divide, remainder, bitwise and, and
 * bitwise or. Each class keeps two operand subtrees, evaluates them left then right with the same
 * processor and flags, and combines the two values with the matching ValueType operator, which
 * decides validity. A result that is both valid and constant is stored on the node and returned on
 * later calls without evaluating the operands again. ToString joins the operands' own text around
 * the operator, and ToString(format) passes the format down to both operands.
 */
using System;

namespace torneTec.EIF.Action
{
    public class ActionOperationMul<T> : ActionBase<T> where T : ValueType
    {
        ActionBase<T> Expression1;
        ActionBase<T> Expression2;
        /// <summary>
        /// Cached result. It stays null until an evaluation yields a valid constant, and once set
        /// it answers every later GetValue, whatever processor or flags are passed.
        /// </summary>
        ValueType Value;

        public ActionOperationMul(ActionBase<T> Expression1, ActionBase<T> Expression2)
        {
            this.Expression1 = Expression1;
            this.Expression2 = Expression2;
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            if (null != this.Value)
            {
                return this.Value;
            }
            // Both operands are evaluated on every uncached call, even when the first is already
            // invalid. The tests show 1 * u ends invalid because the operator carries the
            // invalidity into the result.
            ValueType Value1 = Expression1.GetValue(iFunctionProcessor,Flags);
            ValueType Value2 = Expression2.GetValue(iFunctionProcessor,Flags);

            ValueType Value = Value1*Value2;

            // Invalid or non-constant results are never cached. So x * 2 gives 2 while x is 1 and
            // 4 once x becomes 2, and a name that is unknown now can still succeed on a later
            // call.
            if (Value.ValueValid && Value.IsConstant)
            {
                this.Value = Value;
            }

            return Value;
        }

        /// <summary>
        /// Mul and Div render without spaces around the operator, while Mod, And and Or keep them;
        /// parsing 1+2*3 and rendering it gives 1 + 2*3.
        /// </summary>
        public override string ToString()
        {
            string Action = "";
            Action += Expression1.ToString();
            Action += "*";
            Action += Expression2.ToString();
            return Action;
        }

        /// <summary>
        /// Every formatted rendering puts spaces around the operator, so the same tree gives 1 + 2
        /// * 3 here. No parentheses are added, so grouping shows only if an operand renders its
        /// own.
        /// </summary>
        public override string ToString(string format)
        {
            string Action = "";
            Action += Expression1.ToString(format);
            Action += " * ";
            Action += Expression2.ToString(format);
            return Action;
        }
    }

    /// <summary>
    /// Division node; the result for a zero divisor is left to the ValueType / operator.
    /// </summary>
    public class ActionOperationDiv<T> : ActionBase<T> where T : ValueType
    {
        ActionBase<T> Expression1;
        ActionBase<T> Expression2;
        ValueType Value;

        public ActionOperationDiv(ActionBase<T> Expression1, ActionBase<T> Expression2)
        {
            this.Expression1 = Expression1;
            this.Expression2 = Expression2;
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            if (null != this.Value)
            {
                return this.Value;
            }
            ValueType Value1 = Expression1.GetValue(iFunctionProcessor, Flags);
            ValueType Value2 = Expression2.GetValue(iFunctionProcessor, Flags);

            ValueType Value = Value1 / Value2;

            // Same caching rule as multiplication: only a valid constant quotient is kept.
            if (Value.ValueValid && Value.IsConstant)
            {
                this.Value = Value;
            }

            return Value;
        }

        public override string ToString()
        {
            string Action = "";
            Action += Expression1.ToString();
            // No spaces here, matching the multiplication node.
            Action += "/";
            Action += Expression2.ToString();
            return Action;
        }

        public override string ToString(string format)
        {
            string Action = "";
            Action += Expression1.ToString(format);
            Action += " / ";
            Action += Expression2.ToString(format);
            return Action;
        }
    }

    /// <summary>
    /// Remainder node; its sign and its behaviour with a zero divisor both come from the ValueType
    /// % operator.
    /// </summary>
    public class ActionOperationMod<T> : ActionBase<T> where T : ValueType
    {
        ActionBase<T> Expression1;
        ActionBase<T> Expression2;
        ValueType Value;

        public ActionOperationMod(ActionBase<T> Expression1, ActionBase<T> Expression2)
        {
            this.Expression1 = Expression1;
            this.Expression2 = Expression2;
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            if (null != this.Value)
            {
                return this.Value;
            }
            ValueType Value1 = Expression1.GetValue(iFunctionProcessor, Flags);
            ValueType Value2 = Expression2.GetValue(iFunctionProcessor, Flags);

            ValueType Value = Value1 % Value2;

            if (Value.ValueValid && Value.IsConstant)
            {
                this.Value = Value;
            }

            return Value;
        }

        public override string ToString()
        {
            string Action = "";
            Action += Expression1.ToString();
            // Unlike * and /, the compact form keeps spaces around %.
            Action += " % ";
            Action += Expression2.ToString();
            return Action;
        }

        public override string ToString(string format)
        {
            string Action = "";
            Action += Expression1.ToString(format);
            Action += " % ";
            Action += Expression2.ToString(format);
            return Action;
        }
    }

    /// <summary>
    /// Bitwise and node. The tests show 2 * 3 &amp; 1 evaluates to 2, which is 2 * (3 &amp; 1). So
    /// the parser binds &amp; tighter than *, and this node ends up as the right operand of a
    /// multiplication.
    /// </summary>
    public class ActionOperationAnd<T> : ActionBase<T> where T : ValueType
    {
        ActionBase<T> Expression1;
        ActionBase<T> Expression2;
        ValueType Value;

        public ActionOperationAnd(ActionBase<T> Expression1, ActionBase<T> Expression2)
        {
            this.Expression1 = Expression1;
            this.Expression2 = Expression2;
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            if (null != this.Value)
            {
                return this.Value;
            }
            ValueType Value1 = Expression1.GetValue(iFunctionProcessor, Flags);
            ValueType Value2 = Expression2.GetValue(iFunctionProcessor, Flags);

            ValueType Value = Value1 & Value2;

            if (Value.ValueValid && Value.IsConstant)
            {
                this.Value = Value;
            }

            return Value;
        }

        public override string ToString()
        {
            string Action = "";
            Action += Expression1.ToString();
            Action += " & ";
            Action += Expression2.ToString();
            return Action;
        }

        public override string ToString(string format)
        {
            string Action = "";
            Action += Expression1.ToString(format);
            Action += " & ";
            Action += Expression2.ToString(format);
            return Action;
        }
    }

    /// <summary>
    /// Bitwise or node; in the tests, 0xF0 | 0x0F gives 255.
    /// </summary>
    public class ActionOperationOr<T> : ActionBase<T> where T : ValueType
    {
        ActionBase<T> Expression1;
        ActionBase<T> Expression2;
        ValueType Value;

        public ActionOperationOr(ActionBase<T> Expression1, ActionBase<T> Expression2)
        {
            this.Expression1 = Expression1;
            this.Expression2 = Expression2;
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            // As in the other nodes, a cache hit returns before either operand is evaluated.
            if (null != this.Value)
            {
                return this.Value;
            }
            ValueType Value1 = Expression1.GetValue(iFunctionProcessor, Flags);
            ValueType Value2 = Expression2.GetValue(iFunctionProcessor, Flags);

            ValueType Value = Value1 | Value2;

            if (Value.ValueValid && Value.IsConstant)
            {
                this.Value = Value;
            }

            return Value;
        }

        public override string ToString()
        {
            string Action = "";
            Action += Expression1.ToString();
            Action += " | ";
            Action += Expression2.ToString();
            return Action;
        }

        public override string ToString(string format)
        {
            string Action = "";
            Action += Expression1.ToString(format);
            Action += " | ";
            Action += Expression2.ToString(format);
            return Action;
        }
    }
}
