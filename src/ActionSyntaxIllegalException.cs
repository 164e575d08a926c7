/*
 * Signals a syntax error in an action string, naming the failing position and the action text.
 */
using System;

namespace torneTec.EIF.Action
{
    public class ActionSyntaxIllegalException : System.Exception
    {
        public ActionSyntaxIllegalException(String action, Int32 index)
            : base("Syntax Error at Position '" + index.ToString() + "' in Action '" + action + "'")
        {
        }
    }
}
