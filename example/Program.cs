/*
 * Runs every command-line argument through two expression engines side by side and prints one line
 * per argument with both results. The typed engine is ActionExpression over ValueTypeUInt64 and
 * the long-based engine is Action.ProcessAction. Each engine's processor chain and flags are built
 * once, before the loop.
 */
using torneTec.EIF.Action;
using Action = torneTec.EIF.Action.Action;
using Container = torneTec.EIF.Container.Container;

// Each argument is one statement text, evaluated in order by both engines; values set by one
// argument stay for the next.
if (0 == args.Length)
{
    System.Console.WriteLine("usage: dotnet run --project example -- \"x = 5\" \"x * 2 + 1\" ...");
    return;
}

// The value container is placed ahead of the standard functions, so it is asked first.
IFunctionProcessor typedProcessor = new FunctionProcessorConcatenate(new FunctionProcessorValueContainer<ValueTypeUInt64>(true), new FunctionProcessorStandard());
Container typedFlags = new Container();
IFFunctionProcessor longProcessor = new FunctionProcessorConcatenate2(new IFFunctionProcessor[] { new FunctionProcessorValueContainer2(true), new FunctionProcessorStandard2() });
string[] longFlags = new string[0];

foreach (string text in args)
{
    string typedResult;
    try
    {
        ActionBase<ValueTypeUInt64> typedAction = ActionExpression<ValueTypeUInt64>.GetAction(text);
        // GetAction returns null for some malformed text, such as an unclosed parenthesis, and
        // throws for other malformed text; neither case yields a number.
        ValueType typedValue = (null == typedAction) ? ValueType.Invalid : typedAction.GetValue(typedProcessor, typedFlags);
        typedResult = typedValue.ValueValid ? ((long)typedValue).ToString() : "invalid";
    }
    catch (ActionSyntaxIllegalException e)
    {
        typedResult = e.Message;
    }

    bool longValid;
    long longValue = Action.ProcessAction(longProcessor, text, longFlags, out longValid);
    string longResult = longValid ? longValue.ToString() : "invalid";

    System.Console.WriteLine(text + "  =>  typed: " + typedResult + ", long: " + longResult);
}
