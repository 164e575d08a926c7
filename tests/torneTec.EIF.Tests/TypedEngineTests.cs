/*
 * xUnit tests for the typed engine. Texts are parsed by
 * ActionExpression<ValueTypeUInt64>.GetAction and evaluated against the value container chained
 * before the standard functions. Results are shown as signed longs or the text invalid. Each test
 * starts with an empty container, while values stored by one Run are read by the next within the
 * same test.
 */
using System.Collections.Generic;
using torneTec.EIF.Action;
using Xunit;
using Container = torneTec.EIF.Container.Container;
using ValueType = torneTec.EIF.Action.ValueType;

namespace EIFTests
{
    /// <summary>
    /// ActionExpression over FunctionProcessorConcatenate(FunctionProcessorValueContainer,
    /// FunctionProcessorStandard), joined as the example joins them.
    /// </summary>
    public class TypedEngineTests
    {
        private readonly Container Flags = new Container();
        private readonly FunctionProcessorValueContainer<ValueTypeUInt64> Values = new FunctionProcessorValueContainer<ValueTypeUInt64>(true);
        private readonly IFunctionProcessor Processor;

        public TypedEngineTests()
        {
            Processor = new FunctionProcessorConcatenate(Values, new FunctionProcessorStandard());
        }

        private static string Show(ValueType Value)
        {
            // The cast shows the UInt64 value as signed, which is how -5 and the negative built-in
            // results print.
            return Value.ValueValid ? ((long)Value).ToString() : "invalid";
        }

        private string Run(string Text)
        {
            // Run needs text that parses to an action; a null from GetAction would fail here
            // rather than show invalid.
            return Show(ActionExpression<ValueTypeUInt64>.GetAction(Text).GetValue(Processor, Flags));
        }

        [Fact]
        public void Arithmetic_bitwise_shifts_and_comparisons_follow_precedence()
        {
            Assert.Equal("7", Run("1 + 2 * 3"));
            Assert.Equal("9", Run("(1 + 2) * 3"));
            Assert.Equal("9", Run("10 - 2 + 1"));
            Assert.Equal("2", Run("8 / 2 / 2"));
            Assert.Equal("8", Run("8 / 2 * 2"));
            Assert.Equal("-5", Run("-5"));
            Assert.Equal("255", Run("0xF0 | 0x0F"));
            // & binds tighter than *: 2 * (3 & 1) gives 2, whereas (2 * 3) & 1 would give 0.
            Assert.Equal("2", Run("2 * 3 & 1"));
            // << binds tighter than +: 1 + (1 << 2) gives 5, not 8.
            Assert.Equal("5", Run("1 + 1 << 2"));
            Assert.Equal("16", Run("256 >> 4"));
            Assert.Equal("1", Run("1 + 2 < 4"));
            Assert.Equal("0", Run("3 >= 4"));
            Assert.Equal("1", Run("2 == 2"));
            Assert.Equal("0", Run("2 != 2"));
            Assert.Equal("1", Run("4 <= 4"));
            Assert.Equal("1", Run("5 > 4"));
            // A ValueType does not equal a plain long through Equals, so values are compared
            // through the long cast, as in Show.
            Assert.False(ActionExpression<ValueTypeUInt64>.GetAction("5").GetValue(Processor, Flags).Equals(5L));
        }

        [Fact]
        public void Conditions_pick_a_branch_also_nested_and_inside_parameters()
        {
            Assert.Equal("5", Run("1 ? 5 : 6"));
            Assert.Equal("6", Run("0 ? 5 : 6"));
            Assert.Equal("2", Run("1 ? (0 ? 1 : 2) : 3"));
            // The conditional inside the parameter list is evaluated to 5 before the call sees it.
            Assert.Equal("3", Run("rng[1 ? 5 : 6, 0, 3]"));
        }

        [Fact]
        public void Assignments_statement_lists_and_indexed_values_are_kept()
        {
            Assert.Equal("5", Run("x = 5"));
            Assert.Equal("3", Run("c = d = 7; c - d + 3"));
            // x still holds 5 from the first assignment, so 5 * 2 + 1 gives 11.
            Assert.Equal("11", Run("x * 2 + 1"));
            Assert.Equal("7", Run("a[1] = 3; a[2] = 4; a[1] + a[2]"));
            Assert.Equal("5", Run("i = 2; a[i] = 5; a[i]"));
            // A comma also separates statements. The conditional sits inside the assignment, so x
            // gets 2, and the list yields y's value of 4.
            Assert.Equal("4", Run("x = 1 ? 2 : 3, y = 4"));
            Assert.Equal("2", Run("x"));
            Assert.Equal("4", Run("y"));
        }

        [Fact]
        public void Rendering_writes_the_tree_back_as_text()
        {
            Assert.Equal("1 + 2*3", ActionExpression<ValueTypeUInt64>.GetAction("1+2*3").ToString());
            Assert.Equal("1 + 2 * 3", ActionExpression<ValueTypeUInt64>.GetAction("1+2*3").ToString("x"));
            Assert.Equal("a = 1; b = a + 2", ActionExpression<ValueTypeUInt64>.GetAction("a = 1; b = a + 2").ToString());
            Assert.Equal("((c)) ? (1) : (2)", ActionExpression<ValueTypeUInt64>.GetAction("c ? 1 : 2").ToString());

            ActionFunction<ValueTypeUInt64> Function = (ActionFunction<ValueTypeUInt64>)ActionExpression<ValueTypeUInt64>.GetAction("f[1, 2]");
            // ActionStringShort is used only by the s format; the plain form and other formats
            // give the full call text.
            Function.ActionStringShort = "F";
            Assert.Equal("f[1, 2]", Function.ToString());
            Assert.Equal("F", Function.ToString("s"));
            Assert.Equal("f[1, 2]", Function.ToString("x"));
        }

        [Fact]
        public void Syntax_errors_throw_or_give_no_action()
        {
            // An unmatched bracket in a call throws, while an unclosed parenthesis makes GetAction
            // return null.
            Assert.Throws<ActionSyntaxIllegalException>(() => ActionExpression<ValueTypeUInt64>.GetAction("f[1)"));
            Assert.Null(ActionExpression<ValueTypeUInt64>.GetAction("(1 + 2"));
        }

        [Fact]
        public void Built_in_functions_compute_and_refuse_a_wrong_parameter_count()
        {
            Assert.Equal("240", Run("rev[0x0F, 8]"));
            Assert.Equal("15", Run("bit[0xF0, 7, 4]"));
            Assert.Equal("invalid", Run("bit[1, 0, 65]"));
            Assert.Equal("-128", Run("sgn[0x80, 8]"));
            Assert.Equal("127", Run("sgn[0x7F, 8]"));
            Assert.Equal("10", Run("rng[15, 0, 10]"));
            Assert.Equal("-1", Run("not[0]"));
            Assert.Equal("127", Run("ssov[200, 8]"));
            Assert.Equal("-128", Run("ssov[0 - 200, 8]"));
            Assert.Equal("255", Run("suov[300, 8]"));
            Assert.Equal("0", Run("suov[0 - 1, 8]"));
            // A wrong parameter count or an unknown parameter makes the call invalid.
            Assert.Equal("invalid", Run("rev[1]"));
            Assert.Equal("invalid", Run("rng[1, u, 3]"));
        }

        [Fact]
        public void Reverse_order_leaves_its_parsed_parameters_unchanged()
        {
            ActionBase<ValueTypeUInt64> Reverse = ActionExpression<ValueTypeUInt64>.GetAction("rev[3, 4]");
            // Evaluating the same tree twice gives the same result, so the call leaves its parsed
            // parameters as they were.
            Assert.Equal("12", Show(Reverse.GetValue(Processor, Flags)));
            Assert.Equal("12", Show(Reverse.GetValue(Processor, Flags)));
        }

        [Fact]
        public void Value_container_restores_globals_and_snapshots()
        {
            Run("g = 9");
            // Registering a global overwrites the value already stored, so 9 becomes 4. Reset()
            // later restores it while dropping names set only by Run.
            Values.RegisterGlobals(Processor, new Dictionary<string, string> { { "g", "g = 4" } }, Flags);
            Assert.Equal("4", Run("g"));
            Run("g = 7; l = 1");
            Values.Reset();
            Assert.Equal("4", Run("g"));
            Assert.Equal("invalid", Run("l"));

            Run("g[2] = 3");
            // Reset with a name removes that name together with its indexed entries, such as g[2].
            Values.Reset("g");
            Assert.Equal("invalid", Run("g"));
            Assert.Equal("invalid", Run("g[2]"));

            Run("s = 1");
            FunctionProcessorValueContainer<ValueTypeUInt64>.Snapshot Snap = Values.GetSnapShot();
            Run("s = 2");
            // RestoreCopySnapShot restores a copy, so the snapshot stays at s = 1 and can be
            // restored again.
            Values.RestoreCopySnapShot(Snap);
            Assert.Equal("1", Run("s"));
            Run("s = 3");
            Values.RestoreCopySnapShot(Snap);
            Assert.Equal("1", Run("s"));

            // RestoreSnapShot uses the snapshot itself, so the later s = 4 lands in it, and
            // restoring it again still shows 4.
            Values.RestoreSnapShot(Snap);
            Run("s = 4");
            Values.RestoreSnapShot(Snap);
            Assert.Equal("4", Run("s"));
        }

        [Fact]
        public void Value_container_refuses_unknown_names_unless_it_creates_them()
        {
            Values.CreateUnknownValues = false;
            // The assignment still yields 1, but with creation off z is not stored.
            Assert.Equal("1", Run("z = 1"));
            Assert.Equal("invalid", Run("z"));
        }

        [Fact]
        public void Concatenate_keeps_the_first_processor_that_accepted_a_name()
        {
            Assert.Equal("12", Run("rev[3, 4]"));
            Run("rev[3, 4] = 1");
            // Unlike in the long engine, assigning to rev[3, 4] leaves later calls answering 12.
            Assert.Equal("12", Run("rev[3, 4]"));
        }

        [Fact]
        public void An_invalid_operand_makes_the_result_invalid()
        {
            Assert.Equal("invalid", Run("u + 1"));
            Assert.Equal("invalid", Run("1 * u"));
            Assert.Equal("invalid", Run("u < 1"));
            Assert.Equal("invalid", Run("1 << u"));
            Assert.Equal("invalid", Run("u ? 1 : 2"));
        }

        [Fact]
        public void Only_valid_constant_results_are_cached()
        {
            ActionBase<ValueTypeUInt64> Constant = ActionExpression<ValueTypeUInt64>.GetAction("rev[3, 4] + 0");
            ActionBase<ValueTypeUInt64> Variable = ActionExpression<ValueTypeUInt64>.GetAction("x + 0");
            Run("x = 1");
            Assert.Equal("12", Show(Constant.GetValue(Processor, Flags)));
            Assert.Equal("1", Show(Variable.GetValue(Processor, Flags)));

            Run("x = 2");
            IFunctionProcessor ValuesOnly = Values;
            // Only the container is passed here, yet the constant sum returns the cached 12, while
            // x + 0 is recomputed and gives 2.
            Assert.Equal("12", Show(Constant.GetValue(ValuesOnly, Flags)));
            Assert.Equal("2", Show(Variable.GetValue(ValuesOnly, Flags)));
        }

        [Fact]
        public void A_condition_counts_only_a_positive_selector()
        {
            // A negative selector takes the second branch, as zero does.
            Assert.Equal("6", Run("(0 - 1) ? 5 : 6"));
        }
    }
}
