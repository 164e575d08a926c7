/*
 * Evaluates a ternary choice: the condition node runs first, then only one of the two branch
 * nodes, so the branch not taken is never evaluated and any writes it contains do not happen.
 */
using System;

namespace torneTec.EIF.Action
{
    public class ActionCondition<T> : ActionBase<T> where T : ValueType
    {
        public readonly ActionBase<T> Condition;
        public readonly ActionBase<T> ConditionTrue;        
        public readonly ActionBase<T> ConditionFalse;

        internal ActionCondition(ActionBase<T> Condition, ActionBase<T> ConditionTrue, ActionBase<T> ConditionFalse)
        {
            this.Condition = Condition;
            this.ConditionTrue = ConditionTrue;
            this.ConditionFalse = ConditionFalse;
        }

        public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
        {
            ValueType Selector = Condition.GetValue(iFunctionProcessor, Flags);

            // When the selector's ! operator reports true, neither branch runs and Invalid is
            // returned.
            if (!Selector)
            {
                return ValueType.Invalid;
            }

            // Only a selector whose int value is greater than zero picks the true branch; 0 and
            // negative values such as -1 go to the false branch.
            if( 0 < (int)Selector )
            {
                return ConditionTrue.GetValue(iFunctionProcessor, Flags);
            }
            else
            {
                return ConditionFalse.GetValue(iFunctionProcessor, Flags);
            }
        }

        public override string ToString()
        {
            // Renders as "((cond)) ? (a) : (b)".
            string Action = "(";
            Action += "(" + Condition.ToString() + ")";
            Action += ") ? (" + ConditionTrue.ToString();
            Action += ") : (" + ConditionFalse.ToString() + ")";
            return Action;
        }

        public override string ToString(string format)
        {
            string Action = "(";
            Action += "(" + Condition.ToString() + ")";
            Action += ") ? (" + ConditionTrue.ToString(format);
            Action += ") : (" + ConditionFalse.ToString(format) + ")";
            return Action;
        }
    }
}
