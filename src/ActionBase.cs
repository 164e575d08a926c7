/*
 * Turns expression text into nodes by finding operators at the outermost nesting level. A static
 * operator table, sorted from loosest to tightest binding, and three lookup tables built from it
 * steer the scan. GetOperators finds the first top-level occurrence of the loosest operator
 * present, then its same-priority siblings, and GetOperatorValues cuts the text at them. GetRIndex
 * does the bracket- and ternary-aware scanning the other helpers rely on. Static members exist
 * once per closed generic type, so each T has its own tables and counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;

namespace torneTec.EIF.Action
{
	public class ActionBase<T> where T: ValueType
	{
		protected enum ActionType
		{
			action,			// ;
			value,			// 10, 0xa, "Hello World"
			function,		// max[x,y,z]
			assignment,		// x = 0
			expression,		// (x == 0)
			condition,		// (x == 0) ? 1 : 2
			nullAction,		// 0
			error			// 0x10G3, 1a, "Hello
		}

		private static int RegexUsedNumber = 0;
		private static int RegexRefreshLimit = 10000;
		private static Regex RegexNumber = new Regex("^[0-9]*$", RegexOptions.Compiled);
		/// <summary>
		/// Group 1 is the text before the first '[' without surrounding spaces, and group 2 is
		/// everything up to the last ']', so 'max[a,[b]]' gives 'max' and 'a,[b]'.
		/// </summary>
		private static Regex RegexFunctionParam = new Regex("^ *(.*?) *\\[(.*)\\] *$", RegexOptions.Compiled);

		/// <summary>
		/// The 10001st construction recreates both compiled regexes, restarts the shared counter at
		/// zero and forces a full garbage collection.
		/// </summary>
		protected ActionBase() 
		{
			RegexUsedNumber++;

			if (RegexUsedNumber > RegexRefreshLimit)
			{
				RegexNumber = new Regex("^[0-9]*$", RegexOptions.Compiled);
				RegexFunctionParam = new Regex("^ *(.*?) *\\[(.*)\\] *$", RegexOptions.Compiled);
				RegexUsedNumber = 0;
				GC.Collect();
			}
		}

		public virtual ValueType GetValue(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Interprets the evaluated value as bool, so it throws just as GetValue does unless a
		/// subclass overrides one of them.
		/// </summary>
		public virtual bool Process(IFunctionProcessor iFunctionProcessor, Container.Container Flags)
		{
			return (bool)this.GetValue(iFunctionProcessor, Flags);
		}

		public virtual bool SetValue(IFunctionProcessor iFunctionProcessor, ValueType Value, Container.Container Flags)
		{
			throw new NotImplementedException();
		}

		public virtual string ToString(string format)
		{
			return this.ToString();
		}

		#region statische Methoden und Variablen

		// Separators
		private static string SeparatorDefault = "+-*/<>&|!;,=?:";


		// Operatoren in order of Precedence
		private static OpPrio[] opPrioList = opPrioListInitialize();
		/// <summary>
		/// Larger priority numbers bind looser and are split first: ';' and ',' come above '=',
		/// then '?' and ':', the comparisons, additive, multiplicative, '|', '&amp;' and the shifts
		/// at 0.
		/// </summary>
		private static OpPrio[] opPrioListInitialize() 
		{
			List<OpPrio> opPrioRet = new List<OpPrio>(
			new OpPrio[] { 
				// LEFT TO RIGHT
				new OpPrio("<<",	0,		false, false),		// bitshift () left
				new OpPrio(">>",	0,		false, false),		// bitshift () right
				
				new OpPrio("<=",	200,	false, false),		// less than or equal ()
				new OpPrio(">=",	200,	false, false),		// greater than or equal ()
				new OpPrio("==",	400,	true,  false),		// equal (Commutative)
				new OpPrio("!=",	400,	true,  false),		// not equal(Commutative)
				new OpPrio("<",		600,	false, false),		// less than
				new OpPrio(">",		600,	false, false),		// greater than

				new OpPrio("?",		65000,	false, false),		// conditional assignment
				new OpPrio(":",		65000,	false, false),		// conditional value

				new OpPrio("&",		80,		true,  false),		// bitwise AND
				new OpPrio("|",		100,	true,  false),		// bitwise Or
				
				new OpPrio("*",		120,	true,  false),		// multiplication
				new OpPrio("/",		120,	false, false),		// division
				
				new OpPrio("+",		160,	true,  false),		// addition
				new OpPrio("-",		160,	true,  false),		// subtraction        
				
				new OpPrio("=",		65500,	false,  true),		// assignment					
				new OpPrio(";",		65535,	false,  true),		// action separator
				new OpPrio(",",		65535,	false,  true)		// parameter separator
			});

			// Descending priority puts the loosest operator at index 0; equal priorities compare
			// as 0, and List.Sort does not keep their relative order.
			opPrioRet.Sort(
			delegate(OpPrio x, OpPrio y)
			{
				if (x.priority < y.priority) return 1;
				if (x.priority == y.priority) return 0;
				return -1;
			});

			return opPrioRet.ToArray();
		}


		/// <summary>
		/// [a][b] lists operators with priority at most a's and above b's, that is, looser than b
		/// within a set headed by a. For a ';' and b '+' that is '=', '?', ':', the comparisons,
		/// ';' and ','; for b ';' it is empty.
		/// </summary>
		private static Dictionary<OpPrio, Dictionary<OpPrio, IList<OpPrio>> > HigherPriorityOperators = HigherPriorityOperatorsInitialize();
		private static Dictionary<OpPrio, Dictionary<OpPrio, IList<OpPrio>>> HigherPriorityOperatorsInitialize()
		{
			Dictionary<OpPrio, Dictionary<OpPrio, IList<OpPrio>>> dict = new Dictionary<OpPrio,Dictionary<OpPrio, IList<OpPrio>>>();
			
			foreach (OpPrio OpPrioWalker  in opPrioList)
			{
				dict.Add(OpPrioWalker, new Dictionary<OpPrio, IList<OpPrio>>());
				
				foreach (OpPrio OpPrioWalkerInner in opPrioList)
				{
					dict[OpPrioWalker].Add
							(OpPrioWalkerInner, 
							new List<OpPrio>(
							opPrioList.Where
								(op => (
										(op.priority <= OpPrioWalker.priority)
									&&	(op.priority > OpPrioWalkerInner.priority)
									))));
				}
			}
			return dict;
		}


		/// <summary>
		/// Maps each operator to all operators of equal priority, itself included, such as '+' to
		/// '+' and '-'.
		/// </summary>
		private static Dictionary<OpPrio, IList<OpPrio>> RelatedOperators = RelatedOperatorsInitialize();
		private static Dictionary<OpPrio, IList<OpPrio>> RelatedOperatorsInitialize()
		{
			Dictionary<OpPrio, IList<OpPrio>> result = new Dictionary<OpPrio, IList<OpPrio>>();

			foreach( OpPrio OpPrioWalker in opPrioList)
			{
				result.Add(
				OpPrioWalker,
				new List<OpPrio>(
				opPrioList.Where(op => (
					op.priority == OpPrioWalker.priority)
					)));
			}
			return result;
		}


		/// <summary>
		/// Maps each operator to the longer operators beginning with its text, such as '&lt;' to
		/// '&lt;&lt;' and '&lt;=', so that a prefix is not taken for a whole operator.
		/// </summary>
		private static Dictionary<OpPrio, IList<OpPrio>> SimilarOperators = SimilarOperatorsInitialize();
		private static Dictionary<OpPrio, IList<OpPrio>> SimilarOperatorsInitialize()
		{
			Dictionary<OpPrio, IList<OpPrio>> result = new Dictionary<OpPrio, IList<OpPrio>>();

			foreach	(OpPrio OpPrioWalker in opPrioList)
			{
				result.Add(
				OpPrioWalker,
				new List<OpPrio>(
				opPrioList.Where(op => ((op.op != OpPrioWalker.op) && (op.op.StartsWith(OpPrioWalker.op)))
				)));
			}
			return result;
		}


		/// <summary>
		/// ops comes from GetOperators, so its first entry decides the kind; ':' and the
		/// comparison, arithmetic and shift operators all count as expression. Without operators,
		/// '0x' prefixes and all-digit text are values, and any other text not starting with '(' is
		/// a function.
		/// </summary>
		protected static ActionType GetActionType(string ActionString, IList<OpPrio> ops)
		{
			char separator;

			if (0 < ops.Count)
			{
				switch (ops[0].op)
				{
					case "?":
					{
						return ActionType.condition;
					}
					case ";":
					{
						return ActionType.action;
					}
					case ",":
					{
						return ActionType.action;
					}
					case "=":
					{
						return ActionType.assignment;
					}
					default:
					{
						return ActionType.expression;
					}
				}
			}

			//else there must be Operator before ( or [ for expression and function
			if (ActionString.StartsWith("("))
			{
				// A '(' with no matching ')' leaves separator '\0' and gives error; an unpaired
				// ']' or ':' inside makes GetRIndex throw.
				int rightInd = GetRIndex(ActionString, 1, ")", out separator);
				switch (separator)
				{
					case ')':
						break;
					default:
						return ActionType.error;
				}

				ActionString = ActionString.Substring(1, rightInd - 1);
				return ActionType.expression;
			}

			if (ActionString.StartsWith("0x"))
			{
				return ActionType.value;
			}

			if (RegexNumber.IsMatch(ActionString))
			{
				return ActionType.value;
			}

			return ActionType.function;
		}


		protected static List<OpPrio> GetOperators(string action)
		{

			int index = 0;
			List<OpPrio> result = new List<OpPrio>();

			OpPrio op = null;
			index = GetOperator(action, 0, opPrioList, out op);

			while (null != op)
			{
				result.Add(op.Clone(index));
				index = GetOperator(action, index + 1, RelatedOperators[op], out op);
			}
			return result;
		}


		/// <summary>
		/// Empty operands before an operator become '0', so '-5' gives ['0','5'], while an empty
		/// trailing operand is dropped, so 'x;' gives ['x'].
		/// </summary>
		protected static IList<string> GetOperatorValues(IList<OpPrio> Operators, string Action)
		{
			List<string> result = new List<string>();
			if (0 == Operators.Count)
			{
				result.Add(Action);
				return result;
			}

			int sInd = 0;
			int len = 0;
			string val = null;

			foreach (OpPrio op in Operators)
			{
				len = op.index - sInd;
				val = Action.Substring(sInd, len).Trim();
				result.Add(("" != val) ? val : "0");

				sInd = op.index + op.op.Length;
			}
			OpPrio opn = Operators.Last();
			sInd = opn.index + opn.op.Length;
			val = Action.Substring(sInd).Trim();
			if ("" != val)
			result.Add(val);

			return result;
		}

		protected static string GetFunctionName(string Action)
		{
			Match match = RegexFunctionParam.Match(Action);
			return match.Success ? match.Groups[1].Value.Trim() : Action.Trim();
		}
		/// <summary>
		/// When the first top-level operator in the brackets is ',', each cut value is one
		/// parameter, and ';' splits too because it shares the priority of ','. Otherwise the
		/// contents form one parameter, so empty brackets give one parameter, the value 0.
		/// </summary>
		protected static IList<ActionBase<T>> GetFunctionParameter(string Action)
		{
			List<ActionBase<T>> result = new List<ActionBase<T>>();
			
			if (!RegexFunctionParam.IsMatch(Action)) 
				return result;

			string param = RegexFunctionParam.Match(Action).Groups[2].Value;
			IList<OpPrio> ops = GetOperators(param);
			IList<string> opVal = GetOperatorValues(ops,param);

			if ((0 < ops.Count) && (ops.First().op == ","))
			{
				foreach (string p in opVal)
				{
					result.Add(ActionExpression<T>.GetAction(p));
				}
			}
			else
			{
				result.Add(ActionExpression<T>.GetAction(param));
			}
			return result;

		}

		#region GetOperator

		private static OpPrio GetOperator(string action, string op)
		{
			OpPrio Operator = null;

			for(int index = 0; (index < action.Length) && (-1 != index); index = GetRIndex(action, index + 1))
			{
				Operator = GetOperator(action, index);
				if ((null != Operator) && (Operator.op == op))
				{
					return Operator.Clone(index);
				}
			}
			return null;
		}

		
		/// <summary>
		/// Picks the longest table operator starting at index, so '&lt;=' beats '&lt;'; it returns
		/// the shared table entry, not a copy.
		/// </summary>
		protected static OpPrio GetOperator(string action, int index)
		{
			OpPrio result = null;

			if (-1 == index) 
				return null;

			foreach (OpPrio op in opPrioList)
			{
				if ((action.Length - index < op.op.Length) || (action.Substring(index, op.op.Length) != op.op))
					continue; 


				if (result == null)
				{
					result = op;	
				}
				else if (result.op.Length < op.op.Length)
				{
					result = op;	// get always the longest operator
				}
			}

			return result;
		}


		/// <summary>
		/// Returns the position of the first top-level occurrence of the loosest operator in
		/// Operators, or -1, with that operator in Operator. Each match narrows the candidates to
		/// strictly looser ones, so later text can only replace it with a looser operator.
		/// </summary>
		protected static int GetOperator(string action, int index, IList<OpPrio> Operators, out OpPrio Operator)
		{
			char separator = ' ';
			Operator = null;
			int result = -1;

			while (index < action.Length)
			{
				OpPrio similarOperator = null;
				bool foundOperator = false;
				string actionTail = action.Substring(index);

				foreach (OpPrio opCandidate in Operators)
				{
					if (actionTail.StartsWith(opCandidate.op))
					{
						similarOperator = opCandidate;
						foundOperator = true;
						foreach (OpPrio simOp in SimilarOperators[opCandidate])
						{
							if (actionTail.StartsWith(simOp.op))
							{
								similarOperator = simOp;
								foundOperator = false;
								break;
							}
						}

						if (foundOperator)
						{
							Operator = opCandidate;
							// Operators[0] is the loosest candidate because every derived list
							// keeps the table order.
							Operators = HigherPriorityOperators[Operators[0]][opCandidate];
							result = index;
							// Nothing looser remains, as after ';' or ',', so the first match is
							// final.
							if (0 == Operators.Count)
								return result;
							
							break;
						}
					}
				}

				// Skips over "(...)", "[...]" and "? ... : ... ;" (or ",") so operators inside them are not
				// seen at this level. A multi-character operator that was rejected is stepped over
				// whole.
				switch (actionTail[0])
				{

					case '?':	// if terniary operator -> do not check the : operator inside here
					{ 
						index = GetRIndex(action, index + 1, ":", out separator) + 1;    // find corresponding :
						// do not search deeper if not found
						if (':' == separator)
						{
							// The else-part runs to the next ';' or ','; the loop resumes at that
							// separator so it can still match.
							index = GetRIndex(action, index, ";,", out separator);
						}
						break;
					}

					case '(':	// if Expression -> ignore it
					{
						index = GetRIndex(action, index + 1, ")", out separator) + 1;    // find corresponding )
						break;
					}

					case '[':	// if StringExpression -> ignore it
					{
						index = GetRIndex(action, index + 1, "]", out separator) + 1;     // find corresponding ]
						break;
					}

					default:
					{
						if (null != similarOperator)
							index += similarOperator.op.Length;
						else 
							index++;	

						break;
					}
				}
				
				if (0 > index)
				{
					return -1;
				}
			}
			return result;
		}

		#endregion

		protected static string GetRValue(string action, int idx)
		{
			int rightInd = GetRIndex(action, idx);

			if (idx > rightInd)
				return null;
			else
				return action.Substring(idx, rightInd - idx).Trim();
		}
		protected static int GetRIndex(string action, int idx)
		{
			char c;
			return GetRIndex(action, idx, SeparatorDefault + " ", out c);
		}
		/// <summary>
		/// Returns the position of the first character from separators at the current nesting
		/// level, with that character in separator, skipping '(...)', '[...]' and '?...:...'
		/// groups. Without one it returns a position at or past the end and '\0'. For 'f[a,b] + c'
		/// from 0, the bracket group is skipped and 6, the space, is returned.
		/// </summary>
		protected static int GetRIndex(string action, int idx, string separators, out char separator)
		{
			bool allowSeparator = false;
			char c = ' ';
			int ret = idx;

			while (-1 != ret)
			{
				if (ret >= action.Length)
				{
					break;
				}
				c = action[ret];

				if (separators.Contains(c))
				{
					// A space counts only after a non-separator character, so leading blanks do
					// not end an empty operand.
					if ((' ' != c) || (allowSeparator))
					{
						separator = c;
						return ret;
					}
				}
				else if (")]:".Contains(c))
				{
					throw new ActionSyntaxIllegalException(action, ret);
				}
				else
				{
					allowSeparator = true;
				}

				switch (c)
				{
					case '?':
					{
						int rightInd = GetRIndex(action, ret + 1, ":;,", out separator); //<-- , for action param

						if (':' == separator)
						{
							ret = GetRIndex(action, rightInd + 1, separators + ";,", out separator);
						}
						else
						{
							ret = rightInd + 1;
						}
						break;
					}
					case '(':
					{
						// The +1 steps past the closing ')' so the next pass does not see it as a
						// stray closer and throw.
						ret = GetRIndex(action, ret + 1, ")", out separator) + 1;
						break; 
					}
					case '[':
					{
						ret = GetRIndex(action, ret + 1, "]", out separator) + 1;
						break;
					}
					default:
					{
						ret++; 
						break;
					}

				}
			}
			separator = '\0';
			return ret;
		}

		/// <summary>
		/// Operator table entry: a larger priority binds looser, and index is the position where a
		/// copy was found in parsed text, -1 on the shared entries.
		/// </summary>
		public class OpPrio
		{
			public string op;
			public int priority;
			public bool commutative;
			public bool separator;
			public int index = -1;
			public OpPrio(string op, int priority, bool commutative, bool separator)
			{
				this.op = op;
				this.priority = priority;
				this.commutative = commutative;
				this.separator = separator;
			}
			public OpPrio Clone()
			{
				return new OpPrio(this.op, this.priority, this.commutative, this.separator) {index = this.index};
			}
			public OpPrio Clone(int index)
			{
				return new OpPrio(this.op, this.priority, this.commutative, this.separator) { index = index };
			}
		}
		#endregion
	}
}
