/*
 * Parses an infix expression string into a tree of Action nodes and evaluates it to a long,
 * reading and writing names through an IFFunctionProcessor. On construction, Initialize tidies the
 * text, GetActionType classifies it by the loosest operator GetOperators finds outside brackets,
 * and the node splits into slaves that each carry the operator joining them to the previous
 * sibling. ProcessAction walks the tree recursively: statements run in order, assignments write
 * through SetValue, conditions pick a branch, expressions fold left to right and names go to Read.
 * Unresolved names leave a tree that GetActionString turns back into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace torneTec.EIF.Action
{
    /// <summary>
    /// Contract for evaluating an action string against a function processor; the second overload
    /// also hands back the resulting number.
    /// </summary>
    public interface IFActionProcessor
    {
        bool ProcessAction(IFFunctionProcessor functionProcessor, string action, string[] flags);
        bool ProcessAction(IFFunctionProcessor functionProcessor, string action, out long value, string[] flags);
    }

    public class Action
    {
        /// <summary>
        /// Node kinds: action is a ';' or ',' list, assignment an '=' chain, condition a '?'
        /// branch, expression an operator chain, value a number literal and function any other
        /// name, optionally with bracketed parameters. error marks an opening parenthesis without
        /// its closing one. A nullAction node that has slaves forwards every property to its first
        /// slave.
        /// </summary>
        public enum actionType { action, value, function, assignment, expression, condition, nullAction, error };

        #region internal classes
        /// <summary>
        /// Operator descriptor. A larger priority number means the operator binds more loosely,
        /// because parsing splits at the largest number first.
        /// </summary>
        protected class opPrio
        {
            public string op;
            public int priority;
            public bool commutative;
            public bool separator;
            /// <summary>
            /// Position of the operator in the scanned text; copies made by Clone(int) carry it, so
            /// the shared table entries keep -1.
            /// </summary>
            public int index = -1;

            public opPrio(string op, int priority, bool commutative, bool separator)
            {
                this.op = op;
                this.priority = priority;
                this.commutative = commutative;
                this.separator = separator;
            }

            public opPrio Clone()
            {
                return new opPrio(op, priority, commutative, separator) { index = index };
            }
            public opPrio Clone(int index)
            {
                return new opPrio(op, priority, commutative, separator) { index = index };
            }
        }
        #endregion

        #region private properties
        /// <summary>
        /// The text is split at the top-level operators with the largest number, so in
        /// "1+2&lt;&lt;3" the '+' (160) splits first and '&lt;&lt;' (0) binds tightest, giving 1 +
        /// 16 = 17. '=' sits below ';' and ',' so statements split before assignments. GetOperator
        /// prefers the longest match at a position, so '&lt;=' wins over '&lt;' whatever the order
        /// here.
        /// </summary>
        private static opPrio[] opPrioList = new opPrio[]{ //Ordered by string length.
            new opPrio("<<", 0, false, false),
            new opPrio(">>", 0, false, false),

            new opPrio("<=", 20, false, false),
            new opPrio(">=", 20, false, false),
            new opPrio("==", 40, true, false),
            new opPrio("!=", 40, true, false), 
            new opPrio("<", 60, false, false),
            new opPrio(">", 60, false, false),
            new opPrio("?", 70, false, false),

            new opPrio("&", 80, true, false),
            new opPrio("|", 100, true, false),
            new opPrio("*", 120, true, false),
            new opPrio("/", 120, false, false),
            new opPrio("+", 160, true, false),
            new opPrio("-", 160, true, false),
            new opPrio("=", 65500, false, true),
            new opPrio(";", 65535, false, true),
            new opPrio(",", 65535, false, true),
        };

        /// <summary>
        /// Decimal literals are digits only, so a leading sign never makes a value; such text is
        /// split at the '-' instead.
        /// </summary>
        static Regex regexNumber = new Regex(@"^[0-9]*$", RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is the name and group 2 the parameter text; the greedy (.*) runs to the last
        /// ']', so "a[b[1]]" gives name "a" and parameters "b[1]".
        /// </summary>
        static Regex regexFunctionParam = new Regex(@"^ *(.*?) *\[(.*)\] *$", RegexOptions.Compiled);
        /// <summary>
        /// These characters end an operand during scanning.
        /// </summary>
        static string SeparatorDefault = "+-*/<>&|!;,=?:";

        /// <summary>
        /// Expression text; for function nodes Initialize cuts it down to the bare name.
        /// </summary>
        private string Action_ = "";
        private actionType ActionType_ = actionType.expression;
        private long Value_ = 0;
        /// <summary>
        /// Value nodes parse lazily and set this on success; several failing processing paths clear
        /// it together with the cached value.
        /// </summary>
        private bool ValueValid_ = false;
        /// <summary>
        /// Operator that joins this node to the sibling before it; a first operand inherits the
        /// operator of its parent node instead.
        /// </summary>
        private opPrio Operator_ = null;
        /// <summary>
        /// Child nodes in source order.
        /// </summary>
        private List<Action> Slaves_ = new List<Action>();
        #endregion

        #region private constructors
        /// <summary>
        /// Used by the Clone methods, which fill the fields through an object initializer.
        /// </summary>
        private Action() { }
        #endregion

        #region public constructors
        /// <summary>
        /// Parses the whole tree right away; evaluation waits for GetValue, GetAction or
        /// ProcessAction.
        /// </summary>
        public Action(string action)
        {
            ActionString = action;
            Initialize();
        }

        /// <summary>
        /// Builds an already evaluated value node whose text is the decimal form of the number.
        /// </summary>
        public Action(long value)
        {
            Value_ = value;
            ValueValid_ = true;
            Action_ = value.ToString();
            ActionType_ = actionType.value;
        }

        /// <summary>
        /// Carries a folded result together with the operator that joins it to the previous
        /// sibling, so a partly evaluated expression keeps its structure.
        /// </summary>
        private Action(long value, opPrio Operator)
        {
            Value_ = value;
            ValueValid_ = true;
            Action_ = value.ToString();
            ActionType_ = actionType.value;
            Operator_ = Operator;
        }

        /// <summary>
        /// Parses an operand split out of a larger expression. The operator is set before
        /// Initialize because GenerateExpressionElements hands it to the first child.
        /// </summary>
        private Action(string action, opPrio Operator)
        {
            ActionString = action;
            this.Operator = Operator;
            Initialize();
        }

        /// <summary>
        /// Rebuilds the text from existing slaves, each preceded by its joining operator, so slaves
        /// "a" (no operator) and "3" with '+' give "a + 3". The type is taken from that text, but
        /// the given slaves are kept instead of being re-split.
        /// </summary>
        private Action(List<Action> slaves, opPrio Operator)
        {
            string act = "";
            Slaves = slaves;
            this.Operator = Operator;
            foreach (Action slave in slaves)
            {
                if (null != slave.Operator)
                    act += " " + slave.Operator.op.Trim();
                act += " " + slave.ActionString.Trim();
            }
            ActionString = act.Trim();
            ActionType = GetActionType();
        }
        #endregion

        #region public methods
        /// <summary>
        /// One-shot parse and evaluation; the validity flag is dropped, so an unknown name and a
        /// real 0 can both come back as 0.
        /// </summary>
        public static long ProcessAction(IFFunctionProcessor iFunctionProcessor, string action, string[] flags)
        {
            bool ValueValid;
            return ProcessAction(iFunctionProcessor, action, flags, out ValueValid);
        }

        public static long ProcessAction(IFFunctionProcessor iFunctionProcessor, string action, string[] flags, out bool ValueValid)
        {
            Action action_ = new Action(action);
            return action_.GetValue(iFunctionProcessor, flags, out ValueValid);
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Each node runs this on its own text, so the whole tree is built eagerly and recursively
        /// through the child constructors.
        /// </summary>
        private void Initialize()
        {
            // Line breaks are removed, each run of spaces is halved by one Replace pass rather
            // than fully collapsed, and a space before ';' and a doubled ';' are dropped.
            ActionString = ActionString.Trim().Replace("\n", "").Replace("\r", "").Replace("  ", " ").Replace(" ;", ";").Replace(";;", ";");

            // GetActionType may strip enclosing parentheses from ActionString, so the switch below
            // splits the inner text.
            ActionType = GetActionType();

            switch (ActionType)
            {
                case actionType.action:
                case actionType.assignment:
                case actionType.expression:
                    Slaves = GenerateExpressionElements();
                    break;

                case actionType.condition:
                    Slaves = GenerateConditionParameter();
                    break;

                case actionType.function:
                    // Parameters are read from the full text before the next line cuts
                    // ActionString down to the bare name; in the other order they would be lost.
                    Slaves = GetFunctionParameter(ActionString);
                    ActionString = GetFunctionName(ActionString);
                    break;

            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Evaluates for its side effects only; the Value getter calls it with no processor to
        /// parse a literal lazily.
        /// </summary>
        private bool Process(IFFunctionProcessor functionProcessor, string[] flags)
        {
            Action actionResult = null;
            return this.ProcessAction(functionProcessor, flags, out actionResult);
        }
        #endregion

        #region public methods
        /// <summary>
        /// A failed evaluation discards the partial result and returns this node, whose text still
        /// shows the original expression; some failing paths have by then cleared its cached value.
        /// </summary>
        public Action GetAction(IFFunctionProcessor functionProcessor, string[] flags)
        {
            Action action;
            if (!this.ProcessAction(functionProcessor, flags, out action))
                return this;

            return action;
        }

        public string GetActionString(IFFunctionProcessor functionProcessor, string[] flags)
        {
            Action action = GetAction(functionProcessor, flags);
            
            if (action == null)
                return null;

            return action.GetActionString();
        }

        /// <summary>
        /// Renders the tree back to text from the slaves, so an evaluated tree shows folded numbers
        /// where values were computed.
        /// </summary>
        public string GetActionString()
        {
            switch (ActionType)
            {
                case actionType.action:
                    // Both ';' and ',' lists are written with ';' after every statement, so
                    // "x=1;y=2" becomes "x= 1; y= 2;".
                    string acts="";
                    foreach (var item in Slaves)
                    {
                        acts += " " + item.GetActionString() + ";";
                    }
                    return acts.Trim();

                    
                    
                case actionType.assignment:
                    string assignments = "";
                    // Every target is followed by "=" and the value comes last, so "a = b = 3"
                    // gives "a= b= 3".
                    for (int i = 0; i < Slaves.Count; i++)
                    {
                        assignments += " " + Slaves[i].GetActionString() + ((i < Slaves.Count - 1) ? "=" : "");
                    }
                    return assignments.Trim();



                case actionType.expression:
                    string opening;
                    string closing;
                    string arg = "";
                    foreach (Action slave in Slaves)
                    {
                        // Nested expressions are bracketed so their grouping survives a re-parse;
                        // operands of other kinds are only padded with spaces.
                        if (slave.ActionType == actionType.expression)
                        {
                            opening = "(";
                            closing = ")";
                        }
                        else
                        {
                            opening = " ";
                            closing = " ";
                        }
                        // The first operand carries the operator that joins this node to its
                        // parent, which the parent writes already.
                        if (null != slave.Operator && Slaves[0] != slave)
                            arg += " " + slave.Operator.op + " " + opening + slave.GetActionString() + closing;
                        else
                            arg += " " + opening + slave.GetActionString() + closing;
                    }
                    return arg.Trim();



                case actionType.condition:
                    // Each part is bracketed so operators inside it stay out of the top-level
                    // split when the text is parsed again.
                    string cond = "( " + Slaves[0].GetActionString() + " )?( " + Slaves[1].GetActionString()+" )";
                    if (2 < Slaves.Count)
                    {
                       cond += ":( " + Slaves[2].GetActionString() + " )";
                    }
                    return cond;



                // Name followed by "[p1,p2]" when there are parameters; the trailing comma is
                // replaced by ']'.
                case actionType.function:
                    string fun = ActionString;
                    if (0 < Slaves.Count)
                    {
                        fun += "[";
                    }
                    foreach (var item in Slaves)
                    {
                        fun += item.GetActionString() + ",";
                    }
                    if (0 < Slaves.Count)
                    {
                        fun = fun.Remove(fun.Length -1)+ "]";
                    }
                    return fun;
                    


                case actionType.nullAction:
                    return "";



                case actionType.error:
                    return "!ERROR!";



                default:
                    return ActionString;
            }
        }

        public long GetValue(IFFunctionProcessor functionProcessor, string[] flags)
        {
            bool ValueValid;
            return GetValue(functionProcessor, flags, out ValueValid);
        }

        /// <summary>
        /// A cached valid value is returned without touching the processor; otherwise the tree is
        /// processed and the result node's value returned, with validity taken from ProcessAction's
        /// return. An expression node stays invalid itself, so each call processes it again.
        /// </summary>
        public long GetValue(IFFunctionProcessor functionProcessor, string[] flags, out bool ValueValid)
        {
            if (!this.ValueValid)
            {
                Action action_;
                ValueValid = ProcessAction(functionProcessor, flags, out action_);
                if (action_ == null)
                    return 0;
                return action_.Value;
            }
            ValueValid = true;
            return Value;
        }

        /// <summary>
        /// Writes expression to the name this node holds through the processor's Write, passing the
        /// node itself as target. A node that does not report the function type returns false
        /// unless it reports nullAction with exactly one slave, which then takes the write.
        /// </summary>
        public bool SetValue(IFFunctionProcessor iFunctionProcessor, string[] flags, Action expression)
        {
            if (ActionType != actionType.function)
            {
                if (ActionType != actionType.nullAction  || Slaves.Count != 1)
                    return false;

                return Slaves[0].SetValue(iFunctionProcessor, flags, expression);

            }

            if (iFunctionProcessor == null)
            {
                // Without a processor there is nowhere to write, so the node is marked invalid.
                ValueValid = false;
                return false;
            }
            iFunctionProcessor.Write(iFunctionProcessor, this, flags, expression);
            return true;
        }

        public override string ToString()
        {
            // Debug text in the form "text ==> value" or "text ==> invalid"; reading Value here
            // can parse a literal.
            return ActionString + (ValueValid ? " ==> " + Value.ToString() : " ==> invalid");
        }
        #endregion

        #region private methods
        
        /// <summary>
        /// Scans the top level, stepping over parentheses and brackets, and keeps only the
        /// operators with the largest priority number, each stamped with its position. In "1-2+3"
        /// both '-' and '+' (160) are kept, giving one three-operand node; in "1*2+3" the '*' found
        /// first is cleared when '+' appears. Returns null when the scan position comes back as -1.
        /// </summary>
        private static List<opPrio> GetOperators(string action)
        {
            char sep;
            List<opPrio> opc = new List<opPrio>();
            int i = GetRIndex(action, 0, SeparatorDefault, out sep);
            while (i < action.Length && -1 != i)
            {
                opPrio op = GetOperator(action, i);

                // A separator that starts no operator, such as ':' or a lone '!', is stepped over.
                if (null == op)
                {
                    i = GetRIndex(action, i + 1, SeparatorDefault, out sep);
                    continue;
                }

                if (0 == opc.Count)
                {
                    opc.Add(op.Clone(i));
                }
                else if (opc[0].priority < op.priority)
                {
                    opc.Clear();
                    opc.Add(op.Clone(i));
                }
                else if (opc[0].priority == op.priority)
                {
                    opc.Add(op.Clone(i));
                }

                // Scanning resumes after the whole operator, so the second character of "<=" is
                // not read again.
                i = GetRIndex(action, i + op.op.Length, SeparatorDefault, out sep);
            }
            if (-1 == i)
            {
                return null;
            }
            return opc;
        }

        /// <summary>
        /// Finds the first position whose longest match is exactly op, so looking for "&lt;" does
        /// not stop at the start of "&lt;=".
        /// </summary>
        private static opPrio GetOperator(string action, string op)
        {
            opPrio opc = null;
            for (int i = 0;
                    i < action.Length && -1 != i;
                    i = GetRIndex(action, i + 1)
                )
            {
                opc = GetOperator(action, i);
                if (null != opc)
                {
                    if (opc.op == op)
                    {
                        return opc.Clone(i);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Longest table entry that matches at index, so "&gt;=" beats "&gt;" and "==" beats "=";
        /// null when nothing matches or index is -1.
        /// </summary>
        private static opPrio GetOperator(string action, int index)
        {
            opPrio result = null;
            if (-1 == index)
            {
                return null;
            }
            foreach (opPrio op in opPrioList)
            {
                if (action.Length - index < op.op.Length)
                    continue;

                if (action.Substring(index, op.op.Length) != op.op)
                    continue;

                if (null == result)
                {
                    result = op;
                    continue;
                }

                if (result.op.Length < op.op.Length)
                {
                    result = op;
                }
            }
            return result;
        }

        /// <summary>
        /// Text from idx up to the next separator or a space after content, trimmed; null when the
        /// scan yields a position before idx.
        /// </summary>
        private static string GetRValue(string action, int idx)
        {
            int i = GetRIndex(action, idx);
            if (idx > i)
            {
                return null;
            }
            return action.Substring(idx, i - idx).Trim();
        }

        /// <summary>
        /// Spaces count as separators here, but only once a non-separator character has been seen.
        /// </summary>
        private static int GetRIndex(string action, int idx)
        {
            char sep;
            return GetRIndex(action, idx, SeparatorDefault +" ", out sep);
        }

        /// <summary>
        /// Returns the index of the first character from separators that ends the operand starting
        /// at idx, or action.Length with separator '\0' when none does. A space in separators is
        /// skipped until content appears, so scanning "  ab+c" with spaces allowed stops at 4, and
        /// parentheses and brackets are stepped over whole.
        /// </summary>
        private static int GetRIndex(string action, int idx, string separators, out char separator)
        {
            bool allowSeparator = false;
            char curSep = ' ';
            int i = idx;
            while (-1 != i && i < action.Length)
            {
                curSep = action[i];
                if (separators.Contains(curSep))
                {
                    if (curSep != ' ' || allowSeparator)
                    {
                        separator = curSep;
                        return i;
                    }
                }
                else
                {
                    allowSeparator = true;
                }

                switch (curSep)
                {
                    case '?':
                        // A '?' followed by ':' is jumped over as a whole. The scan resumes after
                        // the else operand, so a nested conditional is not split on its own
                        // operators. The else operand also ends at the caller's separators, such as
                        // the ')' that closes the conditional.
                        int t = GetRIndex(action, i + 1, SeparatorDefault + ":", out separator);
                        if (separator == ':')
                        {
                            i = GetRIndex(action, t + 1, SeparatorDefault + separators, out separator);
                        }
                        else
                        {
                            i = t + 1;
                        }
                        break;

                    case '(':
                        // Scans to the matching ')'; a nested '(' is skipped by the recursive call.
                        i = GetRIndex(action, i + 1, ")", out separator) + 1;
                        break;

                    case '[':
                        // Brackets of function parameters are skipped like parentheses, so a comma
                        // inside "f[1,2]" does not split the outer list.
                        i = GetRIndex(action, i + 1, "]", out separator) + 1;
                        break;

                    default:
                        i++;
                        break;
                }
            }
            separator = '\0';
            return i;
        }

        /// <summary>
        /// Splits the text at the operators from GetOperators. The first operand takes this node's
        /// own operator and each later one the operator before it, so "a-b+c" gives a (inherited),
        /// b with '-' and c with '+'. Empty operands, as after a trailing ';', are left out.
        /// </summary>
        private List<Action> GenerateExpressionElements()
        {
            List<opPrio> opl;
            List<Action> actionList = new List<Action>();
            opl = GetOperators(ActionString);
            if (0 < opl.Count)
            {
                int lidx = 0;
                int length = 0;
                opPrio lop = opl[0];
                string val = ActionString.Substring(0, lop.index).Trim();
                if ("" != val)
                {
                    actionList.Add(new Action(val, Operator));
                }
                for (int i = 1; i < opl.Count; i++)
                {
                    lidx = lop.index + lop.op.Length;
                    lop = opl[i];
                    length = lop.index - lidx;
                    val = ActionString.Substring(lidx, length).Trim();
                    if ("" != val)
                    {
                        actionList.Add(new Action(val, opl[i - 1]));
                    }
                }
                lop = opl.Last();
                lidx = lop.index + lop.op.Length;
                val = ActionString.Substring(lidx).Trim();
                if ("" != val)
                {
                    actionList.Add(new Action(val, lop));
                }
            }
            else
            {
                // No operator was found, so the type is recomputed and no slaves are made.
                ActionType = GetActionType();
            }
            return actionList;
        }

        /// <summary>
        /// Splits "c?t:e" into condition, then-part and optional else-part, each parsed as its own
        /// Action. Unless '?' is the only kept top-level operator it just reclassifies:
        /// "x&gt;1?5:7" splits because '?' (70) outranks '&gt;' (60), while "a?b+1:c" is an
        /// expression because '+' (160) outranks '?', so such parts need brackets.
        /// </summary>
        private List<Action> GenerateConditionParameter()
        {
            List<Action> actionList = new List<Action>();
            List<opPrio> opl = GetOperators(ActionString);
            if (1 != opl.Count)
            {
                ActionType = GetActionType();
                return actionList;
            }
            if (opl[0].op != "?")
            {
                ActionType = GetActionType();
                return actionList;
            }
            opPrio cond = opl[0];
            string cond1 = ActionString.Substring(0, cond.index);
            char sep;
            // The then-part ends at the next separator; ':' there means an else-part follows,
            // which ends at the next separator or a space after content.
            int j = GetRIndex(ActionString, cond.index + 1, SeparatorDefault, out sep);
            string cond2 = ActionString.Substring(cond.index + 1, j - (cond.index + 1)).Trim();
            string cond3 = null;
            if (':' == sep)
            {
                cond3 = GetRValue(ActionString, j + 1).Trim();
            }
            actionList.Add(new Action(cond1));
            if(null != cond2)
                actionList.Add(new Action(cond2));
            if (null != cond3)
                actionList.Add(new Action(cond3));
            return actionList;
        }

        /// <summary>
        /// Classifies by the first kept top-level operator. Without one, an outer "(...)" is
        /// stripped from ActionString and the inner text classified again, a "0x" prefix or all
        /// digits make a value, and anything else is a function name.
        /// </summary>
        private actionType GetActionType()
        {
            List<opPrio> opl = GetOperators(ActionString);
            char curSep;
            int idx;
            if (0 < opl.Count)
            {
                switch (opl[0].op)
                {
                    case "?":
                        return actionType.condition;
                    case ";":
                        return actionType.action;
                    case ",":
                        return actionType.action;
                    case "=":
                        return actionType.assignment;
                    default:
                        return actionType.expression;
                }
            }
            else if (ActionString.StartsWith("("))
            {
                // Finds the ')' matching the '(' at 0; without one the node is an error. Only the
                // text inside that pair is kept.
                idx = GetRIndex(ActionString, 1, ")", out curSep);
                if (curSep != ')')
                {
                    return actionType.error;
                }
                ActionString = ActionString.Substring(1, idx - 1);
                return GetActionType();
            }
            else if (ActionString.StartsWith(@"0x"))
            {
                return actionType.value;
            }
            else if (regexNumber.IsMatch(ActionString))
            {
                return actionType.value;
            }
            else
            {
                return actionType.function;
            }
        }

        /// <summary>
        /// Name part of "name[params]", trimmed; text without brackets is returned whole.
        /// </summary>
        private static string GetFunctionName(string Action)
        {
            if (!regexFunctionParam.IsMatch(Action))
                return Action.Trim();

            return regexFunctionParam.Match(Action).Groups[1].Value.Trim();
        }

        /// <summary>
        /// The parameter text is parsed as one Action; a top-level comma list yields its slaves as
        /// separate parameters, so "f[1,2+3]" gives "1" and "2+3", while "f[1+2]" gives the single
        /// parameter "1+2".
        /// </summary>
        private static List<Action> GetFunctionParameter(string Action)
        {
            if (!regexFunctionParam.IsMatch(Action))
                return new List<Action>();

            string parameter = regexFunctionParam.Match(Action).Groups[2].Value;
            Action actionToList = new Action(parameter);

            if (1 < actionToList.Slaves.Count() && actionToList.Slaves[1].Operator.op == ",") //If has more than 1 Param, because first param is always the const itself and the rest are splittet by commas
            {
                return actionToList.Slaves;
            }

            return new List<Action> { actionToList };

        }
        
        /// <summary>
        /// Folds two value nodes with b's operator and keeps a's operator on the result; any other
        /// pairing, or a failed computation, gives null.
        /// </summary>
        private Action Merge(Action a, Action b)
        {
            if (a == null)
                return b;
            if (b == null)
                return a;

            if (a.ActionType == actionType.value && b.ActionType == actionType.value)
            {
                bool valid = false;
                long value = ComputeAction(a, b, out valid);
                if (valid)
                {
                    return new Action(value, a.Operator);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Evaluates this node and hands back the result node: a new or cloned node for lists,
        /// assignments and expressions, and often this node itself for values, errors and failures,
        /// whose cached fields are then changed in place. The return reports whether every step
        /// succeeded.
        /// </summary>
        private bool ProcessAction(IFFunctionProcessor functionProcessor, string[] flags, out Action actionResult)
        {
            switch (ActionType)
            {
                case actionType.action:
                    List<Action> actionList = new List<Action>();
                    bool retval = true;
                    actionResult = this;
                    // Statements run in order and later ones still run after one fails; the result
                    // holds the last statement's value.
                    foreach (Action slave in Slaves)
                    {
                        if (!slave.ProcessAction(functionProcessor, flags, out actionResult))
                        {
                            retval = false;
                        }
                        actionList.Add(actionResult);
                    }
                    Action buffer = actionResult;
                    // Clone shares the slave list, so a new list is assigned rather than changing
                    // the original tree's list.
                    actionResult = Clone();
                    actionResult.Slaves = actionList;
                    actionResult.Value = buffer.Value;
                    actionResult.ValueValid = buffer.ValueValid;
                    return retval;

                case actionType.value:
                    actionResult = this;
                    if (actionResult.ValueValid)
                    {
                        return true;
                    }
                    if (actionResult.ActionString.StartsWith("0x"))
                    {
                        // Hex literals are parsed as unsigned and cast, so "0xFFFFFFFFFFFFFFFF"
                        // gives -1.
                        actionResult.Value = (long)ulong.Parse(ActionString.Substring(2), System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        actionResult.Value = long.Parse(ActionString, System.Globalization.NumberStyles.Integer);
                    }
                    // The parsed number is cached on this node, so later calls return at once.
                    actionResult.ValueValid = true;
                    return true;

                case actionType.nullAction:
                    // A nullAction without slaves yields no value but still reports success.
                    if(Slaves.Count == 0) {
                        actionResult = this;
                        actionResult.Value_ = 0;
                        actionResult.ValueValid_ = false;
                        return true;
                    }

                    return Slaves[0].ProcessAction(functionProcessor, flags, out actionResult);

                case actionType.condition:
                    bool processResult;
                    Action eaCond = null;
                    processResult = Slaves[0].ProcessAction(functionProcessor, flags, out eaCond);
                    // An unknown or invalid condition makes the whole conditional invalid without
                    // running either branch.
                    if (!processResult || !eaCond.ValueValid)
                    {
                        actionResult = this;
                        actionResult.Value_ = 0;
                        actionResult.ValueValid_ = false;
                        return false;
                    }
                    // Only a positive condition picks the then-part; 0 and negative values pick
                    // the else-part. The branch is cloned with this node's operator so its result
                    // joins the parent as the conditional did.
                    if (0 < eaCond.Value)
                    {
                        return Slaves[1].Clone(this).ProcessAction(functionProcessor, flags, out actionResult);
                    }
                    else
                    {
                        if (2 < Slaves.Count)
                        {
                            return Slaves[2].Clone(this).ProcessAction(functionProcessor, flags, out actionResult);
                        }
                        else
                        {
                            // A false condition without an else-part yields no value.
                            actionResult = this;
                            actionResult.Value = 0;
                            actionResult.ValueValid = false;
                            return false;
                        }
                    }

                case actionType.error:
                    actionResult = this;
                    actionResult.Value_ = 0;
                    actionResult.ValueValid_ = false;
                    return false;

                case actionType.assignment:
                    {
                        int i = 0;
                        bool valid = true;
                        List<Action> actionList2 = new List<Action>();
                        // Targets are written right to left through pairs, so "a=b=3" evaluates
                        // "3" and writes it to "b", then evaluates "b" and writes it to "a". The
                        // result is the last value.
                        actionList2.Add(Slaves[0]);
                        for (i = Slaves.Count - 2; 0 <= i; i--)
                        {
                            if (!Slaves[i + 1].ProcessAction(functionProcessor, flags, out actionResult))
                            {
                                valid = false;
                            }
                            else if (!Slaves[i].SetValue(functionProcessor, flags, actionResult))
                            {
                                valid = false;
                            }
                            actionList2.Add(actionResult);
                        }
                        actionResult = Clone();
                        actionResult.Slaves = actionList2;
                        // The result takes the value and validity of the last processed right-hand
                        // side, which is the value given to the leftmost target.
                        actionResult.Value = actionResult.Slaves.Last().Value;
                        actionResult.ValueValid = actionResult.Slaves.Last().ValueValid;
                        return valid;
                    }
                case actionType.expression:
                    Action eaAct = null;
                    // tempop starts as the first operand's operator, the one joining this
                    // expression to its parent, so the folded value keeps that link.
                    opPrio tempop = Slaves[0].Operator;
                    bool Valid = true;
                    bool ValidE = true;
                    long TempVal = 0;
                    bool hasRun = false;
                    List<Action> actionList3 = new List<Action>();

                    // Operands fold left to right, each applying its own operator to the running
                    // total, so "1-2+3" gives 1-2 = -1, then -1+3 = 2. For "a+1+2" with a unknown,
                    // a stays as text and 1 and 2 fold to 3 carrying '+', giving a tree for a + 3.
                    foreach (Action slave in Slaves)
                    {
                        if (!slave.ProcessAction(functionProcessor, flags, out eaAct))
                        {
                            if (hasRun)           //Fuer den fall das die 2 letzen aktionen gueltige ergebnisse lieferten
                            {
                                actionList3.Add(new Action(TempVal,tempop));
                                hasRun = false;
                            }
                            actionList3.Add(slave);
                            Valid = false;
                        }
                        else if (!hasRun)
                        {
                            // First operand of a run: its value starts the total without applying
                            // its operator, which is kept for the folded node instead.
                            TempVal = eaAct.Value;
                            hasRun = true;
                            tempop = slave.Operator;
                        }
                        else
                        {
                            // A failed step, such as division by zero, makes the return false
                            // while folding goes on with 0.
                            TempVal = ComputeAction(TempVal, eaAct, out ValidE);
                            if (!ValidE)
                            {
                                Valid = false;
                            }
                        }
                    }
                    // With an unknown operand, a partial tree is returned. A valid run after the
                    // last failure is added as one folded value too.
                    if (0 < actionList3.Count)
                    {
                        if (hasRun)
                        {
                            actionList3.Add(new Action(TempVal, tempop));
                        }
                        actionResult = Clone();
                        actionResult.Slaves = actionList3;
                        return false;
                    }
                    else
                    {
                        // All operands evaluated: the result is a fresh value node carrying this
                        // expression's operator.
                        actionResult = new Action(TempVal, tempop);
                        return Valid;
                    }

                case actionType.function:
                    // Without a processor a name cannot be read, so this node is marked invalid.
                    if (functionProcessor == null)
                    {
                        actionResult = this;

                        Value = 0;

                        ValueValid = false;
                        return false;
                    }
                    // The processor resolves the name to another Action, which takes this node's
                    // operator and is then processed itself, so a name may expand to an expression
                    // or to another name.
                    bool result = functionProcessor.Read(functionProcessor, this, flags, out actionResult);
                    if (!result || actionResult == null)
                    {
                        actionResult = this;

                        ValueValid = false;
                        Value = 0;
                        return false;
                    }
                    actionResult.Operator = Operator;
                    return actionResult.ProcessAction(functionProcessor, flags, out actionResult);
                default:
                    Value = 0;
                    ValueValid = false;
                    actionResult = this;
                    return false;
            }
        }

        /// <summary>
        /// Applies b's operator to the values of a and b; an invalid value on either side, or b
        /// without an operator, makes the result invalid.
        /// </summary>
        private long ComputeAction(Action a, Action b, out bool valid)
        {
            if (!a.ValueValid)
            {
                valid = false;
                return 0;
            }
            if (!b.ValueValid)
            {
                valid = false;
                return 0;
            }
            if (b.Operator == null)
            {
                valid = false;
                return 0;
            }

            return ComputeAction(a.Value, b.Value, b.Operator, out valid);
        }

        private long ComputeAction(long a, Action b, out bool valid)
        {
            if (!b.ValueValid)
            {
                valid = false;
                return 0;
            }
            if (b.Operator == null)
            {
                valid = false;
                return 0;
            }

            return ComputeAction(a, b.Value, b.Operator, out valid);
        }

        /// <summary>
        /// Comparisons give 1 or 0 and shift counts are cast to int. Division by zero and any other
        /// operator, such as '?' or '=', give 0 and invalid.
        /// </summary>
        private long ComputeAction(long a, long b, opPrio op, out bool valid)
        {
            valid = true;
            switch (op.op)
            {
                case "+":
                    return a + b;
                case "-":
                    return a - b;
                case "*":
                    return a * b;
                case "/":
                    if (b == 0)
                    {
                        valid = false;
                        return 0;
                    }
                    return a / b;
                case "&":
                    return a & b;
                case "|":
                    return a | b;
                case "<<":
                    return a << (int)(b);
                case ">>":
                    return a >> (int)(b);
                case "<":
                    return (a < b) ? 1 : 0;
                case ">":
                    return (a > b) ? 1 : 0;
                case "<=":
                    return (a <= b) ? 1 : 0;
                case ">=":
                    return (a >= b) ? 1 : 0;
                case "==":
                    return (a == b) ? 1 : 0;
                case "!=":
                    return (a != b) ? 1 : 0;
                default:
                    valid = false;
                    return 0;
            }
        }

        /// <summary>
        /// Shallow copy taken through the properties, so a nullAction wrapper copies its first
        /// slave's data, and the copy shares the same slave list object; callers that change slaves
        /// assign a new list first.
        /// </summary>
        public Action Clone()
        {
            return new Action
            {
                Value_ = Value,
                ValueValid_ = ValueValid,
                Action_ = ActionString,
                ActionType_ = ActionType,
                Operator_ = Operator,
                Slaves_ = Slaves
            };
        }

        /// <summary>
        /// Same copy, but with the operator taken from action, so a branch result stands in its
        /// parent's place.
        /// </summary>
        public Action Clone(Action action)
        {
            return new Action
            {
                Value_ = Value,
                ValueValid_ = ValueValid,
                Action_ = ActionString,
                ActionType_ = ActionType,
                Operator_ = action.Operator,
                Slaves_ = Slaves
            };
        }
        #endregion

        #region public properties
        /// <summary>
        /// Each property below forwards to the first slave when this node is nullAction and has
        /// slaves, making such a node a transparent wrapper; otherwise it uses its own field.
        /// </summary>
        public string ActionString
        {
            get
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    return Slaves_[0].ActionString;
                }
                return Action_;
            }
            set
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    Slaves_[0].ActionString = value;
                }
                else
                {
                    Action_ = value;
                }
            }
        }

        public actionType ActionType
        {
            get
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    return Slaves_[0].ActionType;
                }
                return ActionType_;
            }
            set
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    Slaves_[0].ActionType = value;
                }
                else
                {
                    ActionType_ = value;
                }
            }
        }

        public long Value
        {
            get
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    return Slaves_[0].Value;
                }
                // A literal not yet parsed is parsed on first read, with no processor needed.
                if (!ValueValid_ && ActionType_ == actionType.value)
                {
                    Process(null, null);
                }
                return Value_;
            }
            set
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    Slaves_[0].Value = value;
                }
                else
                {
                    Value_ = value;
                }
            }
        }

        public bool ValueValid
        {
            get
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    return Slaves_[0].ValueValid;
                }
                return ValueValid_;
            }
            set
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    Slaves_[0].ValueValid = value;
                }
                else
                {
                    ValueValid_ = value;
                }
            }
        }

        /// <summary>
        /// Private because the joining operator is set only while parsing and folding.
        /// </summary>
        private opPrio Operator
        {
            get
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    return Slaves_[0].Operator;
                }
                return Operator_;
            }
            set
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    Slaves_[0].Operator = value;
                }
                else
                {
                    Operator_ = value;
                }

            }
        }

        public List<Action> Slaves
        {
            get
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    return Slaves_[0].Slaves;
                }
                return Slaves_;
            }
            set
            {
                if (actionType.nullAction == ActionType_ && 0 < Slaves_.Count)
                {
                    Slaves_[0].Slaves = value;
                }
                else
                {
                    Slaves_ = value;
                }
            }
        }
        #endregion
    }
}
