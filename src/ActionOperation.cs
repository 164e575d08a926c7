/*
 * Binary expression nodes: ActionOperation dispatches on the operator text, while
 * ActionOperationAdd and ActionOperationSub hardwire + and -. Each node evaluates the left operand
 * and then the right one and combines them through ValueType's operators. Once a result is both
 * valid and constant, the node stores it in its Value field, and later evaluations return it
 * without touching the operands.
 */
using System;

namespace torneTec.EIF.Action
{
	public class ActionOperation<T> : ActionBase<T> where T : ValueType
	{
		private OpPrio Operator;
		private ActionBase<T> Expression1;
		private ActionBase<T> Expression2;
		/// <summary>
		/// Memoized result; it stays null until a valid constant result has been computed.
		/// </summary>
		private ValueType Value;

		public ActionOperation(ActionBase<T> Expression1, OpPrio Operator, ActionBase<T> Expression2)
		{
			this.Operator = Operator;
			this.Expression1 = Expression1;
			this.Expression2 = Expression2;
		}

		#region GetValue

		public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
		{
			// A cached constant short-circuits evaluation, so operand side effects such as
			// function writes stop running once the result has become constant.
			if (null != Value)
				return this.Value;

			ValueType val1 = Expression1.GetValue(iFunctionProcessor, Flags);
			ValueType val2 = Expression2.GetValue(iFunctionProcessor, Flags);

			ValueType val = ComputeAction(val1, val2, this.Operator);

			// Results that are invalid or not constant are returned but not cached, so they are
			// recomputed on every call.
			if (val.ValueValid && val.IsConstant)
				this.Value = val;

			return val;
		}

		#endregion

		#region ComputeAction

		private ValueType ComputeAction(ValueType a, ValueType b, OpPrio op)
		{
			switch (op.op)
			{
				case "+":	return a + b;
				case "-":	return a - b;
				case "*":	return a * b;
				case "/":	return a / b;
				case "&":	return a & b;
				case "|":	return a | b;
				// A shift count that converts to false is returned itself and no shift happens;
				// otherwise a is shifted by b's int value.
				case "<<":	return ((bool)b) ? a << (int) b	: b;
				case ">>":	return ((bool)b) ? a >> (int) b	: b;

				// Comparisons build a new value from both operands holding 1 for true and 0 for
				// false; for example 3 < 5 gives 1.
				case "<":	return (a < b)  ? a.New(a, b, 1L) : a.New(a, b, 0L);
				case ">":	return (a > b) ? a.New(a, b, 1L) : a.New(a, b, 0L);  
				case "<=":	return (a <= b) ? a.New(a, b, 1L) : a.New(a, b, 0L);
				case ">=":	return (a >= b) ? a.New(a, b, 1L) : a.New(a, b, 0L);
				case "==":	return (a == b) ? a.New(a, b, 1L) : a.New(a, b, 0L);
				case "!=":	return (a != b) ? a.New(a, b, 1L) : a.New(a, b, 0L);
				// An operator string that matches no case yields a value of 0 created with both
				// flags false, and no exception is thrown.
				default:    return a.New(0L, false, false);
			}
		}

		#endregion

		public override string ToString()
		{
			String output = "";
			output += Expression1.ToString();
			// Operands are printed without parentheses, for example "a + b".
			output += " " + Operator.op + " ";
			output += Expression2.ToString();
			return output;
		}

		public override string ToString(string format)
		{
			String output = "";
			output += Expression1.ToString(format);
			output += " " + Operator.op + " ";
			output += Expression2.ToString(format);
			return output;
		}
	}

	public class ActionOperationAdd<T> : ActionBase<T> where T : ValueType
	{
		private ActionBase<T> Expression1;
		private ActionBase<T> Expression2;
		private ValueType Value;

		public ActionOperationAdd(ActionBase<T> Expression1, ActionBase<T> Expression2)
		{
			this.Expression1 = Expression1;
			this.Expression2 = Expression2;
		}

		#region GetValue

		public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
		{
			// Same caching rule as ActionOperation: a stored constant is returned before any
			// operand is evaluated.
			if (null != Value)
				return this.Value;

			ValueType val1 = Expression1.GetValue(iFunctionProcessor, Flags);
			ValueType val2 = Expression2.GetValue(iFunctionProcessor, Flags);

			ValueType val = val1 + val2;

			if (val.ValueValid && val.IsConstant)
				this.Value = val;

			return val;
		}

		#endregion

		public override string ToString()
		{
			String output = "";
			output += Expression1.ToString();
			output += " + ";
			output += Expression2.ToString();
			return output;
		}

		public override string ToString(string format)
		{
			String output = "";
			output += Expression1.ToString(format);
			output += " + ";
			output += Expression2.ToString(format);
			return output;
		}
	}

	public class ActionOperationSub<T> : ActionBase<T> where T : ValueType
	{
		private ActionBase<T> Expression1;
		private ActionBase<T> Expression2;
		private ValueType Value;

		public ActionOperationSub(ActionBase<T> Expression1, ActionBase<T> Expression2)
		{
			this.Expression1 = Expression1;
			this.Expression2 = Expression2;
		}

		#region GetValue

		public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
		{
			// Same rule as the add node: return the cached constant before touching the operands.
			if (null != this.Value)
				return this.Value;

			ValueType val1 = Expression1.GetValue(iFunctionProcessor, Flags);
			ValueType val2 = Expression2.GetValue(iFunctionProcessor, Flags);

			ValueType val = val1 - val2;

			if (val.ValueValid && val.IsConstant)
				this.Value = val;

			return val;
		}

		#endregion

		public override string ToString()
		{
			String output = "";
			output += Expression1.ToString();
			output += " - ";
			output += Expression2.ToString();
			return output;
		}

		public override string ToString(string format)
		{
			String output = "";
			output += Expression1.ToString(format);
			output += " - ";
			output += Expression2.ToString(format);
			return output;
		}
	}
}
