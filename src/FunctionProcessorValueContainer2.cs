/*
 * Stores named values as Action expressions, keyed by a text identifier built from the function
 * name and its evaluated arguments; reg with arguments 3 and 4 becomes "reg[3,4]". Writes create
 * or replace entries, and reads return the stored expression. Globals registered up front carry an
 * init action that Reset restores, while values first created by a write at run time are locals,
 * which Reset clears. Reset leaves constrained entries untouched. RegisterGlobals resets at its
 * end, and that reset is what first loads the init actions of the unconstrained globals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.EIF.Action
{
    public class FunctionProcessorValueContainer2 : FunctionProcessor
    {
        /// <summary>
        /// When false, writes to identifiers that are not already registered fail, and no new local
        /// entry is added.
        /// </summary>
        public bool CreateUnknownValues;

        /// <summary>
        /// Maps each identifier to its slot; entries are added but never removed, so Reset only
        /// changes what they hold.
        /// </summary>
        private Dictionary<string, ValueObj> Values = new Dictionary<string, ValueObj>();

        public bool OptimizeLocals = true;
        public bool OptimizeGlobals = true;

        /// <summary>
        /// One slot holds the current expression, the init expression for globals, and flags that
        /// decide what Reset does. Valid gates Get, so a slot can keep an expression while
        /// reporting no value.
        /// </summary>
        private class ValueObj
        {
            public Action ValueAction;
            public Action ValueActionInit;
            public bool Constrain;
            public bool Valid;
            public bool Global;
            public ValueObj(Action ValueAction, Action ValueActionInit, bool Constrain, bool Global)
            {
                this.ValueAction = ValueAction;
                this.ValueActionInit = ValueActionInit;
                this.Constrain = Constrain;
                this.Global = Global;

                // A slot created without an expression starts invalid, so Get returns null until
                // Set or Reset fills it.
                if (null != ValueAction)
                {
                    Valid = true;
                }
            }

            public void Reset()
            {
                // Constrained slots keep whatever they hold across resets.
                if (Constrain)
                {
                    return;
                }
                if (Global)
                {
                    // A global gets its init action back; one with none stays unset.
                    Set(ValueActionInit);
                    return;
                }
                // Locals lose their expression entirely on reset.
                Valid = false;
                ValueAction = null;
            }

            public Action Get()
            {
                if (!Valid)
                {
                    return null;
                }
                return ValueAction;
            }

            public void Set(Action action)
            {
                ValueAction = action;
                if (null != action)
                {
                    Valid = true;
                }
                else
                {
                    Valid = false;
                }
            }

            /// <summary>
            /// Unlike Set(null), this keeps the stored expression but makes Get return null.
            /// </summary>
            public void Invalidate()
            {
                Valid = false;
            }
        }

        public FunctionProcessorValueContainer2()
        {
        }

        public FunctionProcessorValueContainer2(bool CreateUnknownValues)
        {
            this.CreateUnknownValues = CreateUnknownValues;
        }

        public bool RegisterGlobals(IFFunctionProcessor iFunctionProcessor, string[] globals, string[] flags, bool constrains)
        {
            bool isSuccessfull = true;
            List<string> Statements = globals.ToList();

            foreach (string statement in Statements)
            {
                if ( false == RegisterGlobal(iFunctionProcessor, new Action(statement), flags, constrains) )
                {
                    isSuccessfull = false;
                }
            }

            // The reset loads each unconstrained global's init action, because registration stores
            // it only as the init and leaves the slot empty.
            if (false == Reset(flags))
            {
                isSuccessfull = false;
            }

            return isSuccessfull;
        }

        public bool Reset(string[] flags)
        {
            foreach (ValueObj Value in Values.Values)
            {
                Value.Reset();
            }

            return true;
        }

        public bool GetValue(IFFunctionProcessor iFunctionProcessor, string identifier, string[] flags, out long value)
        {
            // A raw string that is not already a key is parsed as an Action and turned into a
            // canonical identifier, so argument expressions are evaluated before the lookup.
            if (!Values.ContainsKey(identifier))
            {
                identifier = GetIdentifier(iFunctionProcessor, new Action(identifier), flags);
            }

            if (null == identifier || !Values.ContainsKey(identifier))
            {
                value = 0;
                return false;
            }
            bool isValueKnown = false;
            Action action = Values[identifier].Get();
            if (null == action)
            {
                value = 0;
                return false;
            }

            // The stored expression's known flag becomes the return value, so the result is only
            // as known as that expression.
            value = action.GetValue(iFunctionProcessor, flags, out isValueKnown);
            return isValueKnown;           
        }

        public bool GetAction(IFFunctionProcessor iFunctionProcessor, string identifier, string[] flags, out Action action)
        {
            if (!Values.ContainsKey(identifier))
            {
                identifier = GetIdentifier(iFunctionProcessor, new Action(identifier), flags);
            }

            if (null == identifier || !Values.ContainsKey(identifier))
            {
                action = null;
                return false;
            }

            action = Values[identifier].Get();

            if (null == action)
            {
                return false;
            }

            // The stored expression is resolved through GetAction before it is handed out, and a
            // null result counts as failure.
            action = action.GetAction(iFunctionProcessor, flags);
            if (null == action)
            {
                return false;
            }

            return true;
        }

        private bool RegisterGlobal(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, bool Constrain)
        {
            bool isSuccessfull = true;

            // A bare function statement declares a global with no init action; an existing entry
            // with the same identifier is kept.
            if (Action.actionType.function == action.ActionType)
            {
                string identifier = GetIdentifier(iFunctionProcessor, action, flags);
                if (!Values.ContainsKey(identifier))
                {
                    Values.Add(identifier, new ValueObj(null, null, false, true));
                }
                return true;
            }
            else if (Action.actionType.assignment == action.ActionType)
            {
                // For an assignment whose target is a function, the whole assignment statement
                // becomes the init action and replaces any earlier entry for that identifier;
                // other targets are accepted but ignored.
                if (Action.actionType.function == action.Slaves[0].ActionType)
                {
                    string identifier = GetIdentifier(iFunctionProcessor, action.Slaves[0], flags);
                    ValueObj ActionValue = new ValueObj(null, action, Constrain,true);
                    if (!Values.ContainsKey(identifier))
                    {
                        Values.Add(identifier,ActionValue);
                    }
                    else
                    {
                        Values[identifier] = ActionValue;
                    }
                }
                return true;
            }
            else if (Action.actionType.action == action.ActionType )
            {
                // A statement list registers each child in turn; a failure marks the whole call as
                // failed, but the remaining children are still registered.
                foreach (Action actionNext in action.Slaves)
                {
                    if ( false == RegisterGlobal(iFunctionProcessor, actionNext, flags, Constrain) )
                    {
                        isSuccessfull = false;
                    }
                }
                return isSuccessfull;
            }

            // Statement types other than function, assignment or statement list make registration fail.
            return false;
        }

        public override bool Write(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, Action expression)
        {
            string identifier = GetIdentifier(iFunctionProcessor, action, flags);
            if( null == identifier )
            {
                return false;
            }

            if (!Values.ContainsKey(identifier))
            {
                if (!CreateUnknownValues)
                {
                    return false;
                }
                // Entries created by a write are locals, so the next Reset clears them.
                Values.Add(identifier, new ValueObj(expression, null, false, false));
            }
            else
            {
                Values[identifier].Set(expression);
            }

            // A null expression is still stored and clears the slot, but the write reports
            // failure.
            if( null == expression )
            {
                return false;
            }

            return true;
        }

        public override bool Read(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags, out Action expression)
        {
            string identifier = GetIdentifier(iFunctionProcessor, action, flags);
            if (null == identifier)
            {
                expression = null;
                return false;
            }

            if (!Values.ContainsKey(identifier))
            {
                expression = null;
                return false;
            }
            expression = Values[identifier].Get();

            if( null == expression )
            {
                return false;
            }

            return true;
        }

        private string GetIdentifier(IFFunctionProcessor iFunctionProcessor, Action action, string[] flags)
        {
            string Identifier = action.ActionString;
            if (0 < action.Slaves.Count)
            {
                Identifier += "[";
                string delimiter = "";
                List<Action> Parameters = new List<Action>();
                foreach (Action actionSlave in action.Slaves)
                {
                    // Each argument is resolved to an Action and its Value is printed, so
                    // identifiers depend on argument values rather than on their text.
                    Action Parameter = actionSlave.GetAction(iFunctionProcessor, flags);
                    Parameters.Add(Parameter);
                    Identifier = Identifier + delimiter + Parameter.Value.ToString();
                    delimiter = ",";
                }

                // If the resolved parameters fail the base check, no identifier exists, and every
                // caller then treats the name as unknown.
                if (false == FunctionProcessor.CheckParams(Parameters))
                {
                    return null;
                }

                Identifier += "]";
            }
            return Identifier;
        }

    }
}
