/*
 * Builds expression trees from text and evaluates them. The static GetAction normalizes spacing,
 * uses the inherited helpers to find the top-level operators and the node kind, and recurses into
 * each operand to build assignment, condition, function, value, operation or sequence nodes. An
 * instance is a sequence node: evaluation runs its children in order and keeps the last result,
 * while SetValue and ToString visit every child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.EIF.Action;
using System.Collections;


namespace torneTec.EIF.Action
{
	/// <summary>
	/// Created only when a ';' or ',' list yields more than one node.
	/// </summary>
	public class ActionExpression<T>: ActionBase<T> where T : ValueType
	{
		private IList<ActionBase<T>> ActionList = new List<ActionBase<T>>();
		private string Action;

		private ActionExpression(IList<ActionBase<T>> Expressions)
		{
			this.Action = "";
			this.ActionList = new List<ActionBase<T>>(Expressions);
		}

		public static ActionBase<T> GetAction(string Action)
		{
			// Each pair of spaces becomes one in a single pass, so three spaces still leave two;
			// empty text becomes the literal 0.
			Action = Action.Trim().Replace("  ", " ").Replace(" ;",";").Replace(";;",";");
			if ( "" == Action) Action = "0";

			IList<OpPrio> Operators = GetOperators(Action);

			switch(GetActionType(Action, Operators))
			{
				case ActionType.assignment:
				{
					// The target is the first operand; with several '=' the source is reparsed
					// from the text after the first one, the +1 stepping over the one-character
					// operator.
					IList<string> OperatorValues = GetOperatorValues(Operators, Action);
					// In a chain such as "a = b = 3" the source is the rest, "b = 3", so the value
					// is written from right to left.
					return new ActionAssociation<T>( 
						GetAction(OperatorValues[0]),
						GetAction((1 < Operators.Count) ? Action.Substring(Operators[0].index + 1) : OperatorValues[1]));
				}
				case ActionType.action:
				case ActionType.expression:
				{
					IList<string> OperatorValues = GetOperatorValues(Operators, Action);
					// A single node, from parentheses or an operator chain, is returned unwrapped.
					IList<ActionBase<T>> ACs = GetActions(Operators, OperatorValues);
					if (1 == ACs.Count)
					{
						return ACs[0];
					}
					else
					{
						return new ActionExpression<T>(ACs);
					}
				}
				case ActionType.condition:
				{
					// The operands are the condition, the true value and the false value; text
					// with '?' but no top-level ':' has only two, and reading the third throws.
					IList<string> OperatorValues = GetOperatorValues(Operators, Action);
					return new ActionCondition<T>(
												GetAction(OperatorValues[0]),
												GetAction(OperatorValues[1]),
												GetAction(OperatorValues[2]));
				}
				case ActionType.function:
				{
					string FunctionName = GetFunctionName(Action);
					IList<ActionBase<T>> FunctionParameter = GetFunctionParameter(Action);
					return new ActionFunction<T>(FunctionName, FunctionParameter);
				}

				case ActionType.value:
				{
					return new ActionValue<T>(Action);
				}
				default:
				{
					return null;
				}
			}
		}


		/// <summary>
		/// Operator chains fold left, so 'a-b-c' becomes (a-b)-c, each step pairing the node built
		/// so far with the next operand.
		/// </summary>
		protected static IList<ActionBase<T>> GetActions(IList<OpPrio> Operators, IList<string> OperatorValues)
		{
			List<ActionBase<T>> result = new List<ActionBase<T>>();

			if (0 == Operators.Count)
			{
				// From GetAction, operator-free text reaches here only when GetActionType classed
				// it as parenthesized. The outer parentheses are dropped and the inside parsed, so
				// '(a+b)' finds ')' at 4 and parses 'a+b'.
				String val = OperatorValues.First() ;
				//eklammerte Ausdrücke (generiert durch GetOperatorValues) rekursiv auswerten
				if (val.StartsWith("("))
				{
					char separator;
					int rightInd = GetRIndex(val, 1, ")", out separator);
					String actVal = val.Substring(1, rightInd - 1);
					result.Add(GetAction(actVal));
					return result;
				}
				else
				{
					throw new NotSupportedException();
				}
			}

			switch (Operators.First().op)
			{
				case ";":
				{
					foreach (string v in OperatorValues)
					{
						// Skips "0" placeholders, which an empty statement such as ";x" produces.
						// The last value is kept, so a final literal 0 gives 0.
						if ("0" != v || v == OperatorValues.Last())
						{
							result.Add(GetAction(v));
						}
					}
					break;
				}
				case ",":
				{
					foreach (string v in OperatorValues)
					{
						result.Add(GetAction(v));
					}
					break;
				}
				default:
				{
					// A trailing operator, as in 'a+', leaves one operand, and reading the second
					// throws.
					string Value1 = OperatorValues[0];
					string Value2 = OperatorValues[1];
					ActionBase<T> Action1 = ActionExpression<T>.GetAction(GetAction(Value1), Operators.First(), GetAction(Value2));

					for (int i = 1; i < Operators.Count; i++)
					{
						Action1 = GetAction(Action1, Operators[i], GetAction(OperatorValues[i + 1]));
					}
					result.Add(Action1);
					break;
				}
			}
			return result;

		}

		/// <summary>
		/// Arithmetic and bitwise operators get dedicated nodes; comparisons, shifts and others
		/// become a generic ActionOperation carrying their OpPrio.
		/// </summary>
		protected static ActionBase<T> GetAction(ActionBase<T> Expression1, OpPrio Operator, ActionBase<T> Expression2)
		{
			switch (Operator.op)
			{
				case "+":
				{
					return new ActionOperationAdd<T>(Expression1, Expression2);
				}
				case "-":
				{
					return new ActionOperationSub<T>(Expression1, Expression2);
				}
				case "*":
				{
					return new ActionOperationMul<T>(Expression1, Expression2);
				}
				case "/":
				{
					return new ActionOperationDiv<T>(Expression1, Expression2);
				}
				case "%":
				{
					return new ActionOperationMod<T>(Expression1, Expression2);
				}
				case "&":
				{
					return new ActionOperationAnd<T>(Expression1, Expression2);
				}
				case "|":
				{
					return new ActionOperationOr<T>(Expression1, Expression2);
				}
				default:
				{
					return new ActionOperation<T>(Expression1, Operator, Expression2);
				}
			}
		}

		/// <summary>
		/// Parses anew on every call; text classed as error gives a null node, so the call then
		/// throws NullReferenceException.
		/// </summary>
		public static ValueType GetValue(IFunctionProcessor iFunctionProcessor, string Action, Container.Container Flags)
		{
			ActionBase<T> ac = GetAction(Action);
			return ac.GetValue(iFunctionProcessor, Flags);
		}

		/// <summary>
		/// Applies the same spacing rules as GetAction and also removes line breaks.
		/// </summary>
		private void Initialize()
		{
			this.Action = this.Action.Trim().Replace("\n","").Replace("\r","").Replace("  ", " ").Replace(" ;",";").Replace(";;",";");
		}
				
		# region GetValue

		/// <summary>
		/// Earlier results are discarded; an empty list returns ValueType.Invalid.
		/// </summary>
		public override ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
		{
			ValueType result = ValueType.Invalid;

			foreach (ActionBase<T> action in this.ActionList)
			{
				result = action.GetValue(iFunctionProcessor, Flags);
			}
			return result;
		}

		#endregion

		#region SetValue

		/// <summary>
		/// Every child receives the value even after one fails; false means at least one child
		/// returned false.
		/// </summary>
		public override bool SetValue(IFunctionProcessor iFunctionProcessor, ValueType Value, Container.Container Flags)
		{
			bool result = true;

			foreach (ActionBase<T> action in this.ActionList)
			{
				if (false == action.SetValue(iFunctionProcessor, Value, Flags))
				{
					result = false;
				};
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Several children are joined with '; ', and a single one is wrapped in parentheses.
		/// </summary>
		public override string ToString()
		{
			string str = "";
			string sep= "";

			if (1 < this.ActionList.Count)
			{
				foreach (ActionBase<T> exp in this.ActionList) 
				{
					str += sep + exp.ToString();
					sep = "; ";
				}
			}
			else
			{
				str = "( " + this.ActionList[0].ToString() + " )";
			}
			return str;
		}

		public override string ToString(string format)
		{
			string str = "";
			string sep = "";

			if (1 < this.ActionList.Count)
			{
				foreach (ActionBase<T> exp in this.ActionList)
				{
					str += sep + exp.ToString(format);
					sep = "; ";
				}
			}
			else
			{
				str = "( " + this.ActionList[0].ToString(format) + " )";
			}
			return str;
		}
	}
}
