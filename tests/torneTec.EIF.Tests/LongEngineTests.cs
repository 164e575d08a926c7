/*
 * xUnit tests for the long-valued engine. They push statement texts through Action.ProcessAction
 * and turn its out validity flag into a number or the text invalid. xUnit builds a new instance
 * for each test, so stored names start empty in each test but persist between Run calls within one
 * test. The checks cover precedence, conditions, assignments and indexes, rendering, built-ins,
 * global registration and reset, and lookup order.
 */
using torneTec.EIF.Action;
using Xunit;
using Action = torneTec.EIF.Action.Action;

namespace EIFTests
{
    /// <summary>
    /// Action over FunctionProcessorConcatenate2(FunctionProcessorValueContainer2,
    /// FunctionProcessorStandard2), joined as the example joins them.
    /// </summary>
    public class LongEngineTests
    {
        private readonly string[] Flags = new string[0];
        /// <summary>
        /// Kept as its own field so tests can call the container's methods directly as well as
        /// through the chain.
        /// </summary>
        private readonly FunctionProcessorValueContainer2 Values = new FunctionProcessorValueContainer2(true);
        private readonly IFFunctionProcessor Processor;

        public LongEngineTests()
        {
            Processor = new FunctionProcessorConcatenate2(new IFFunctionProcessor[] { Values, new FunctionProcessorStandard2() });
        }

        private string Run(string Text)
        {
            bool Valid;
            long Value = Action.ProcessAction(Processor, Text, Flags, out Valid);
            return Valid ? Value.ToString() : "invalid";
        }

        [Fact]
        public void Arithmetic_comparisons_and_hex_with_the_valid_flag()
        {
            Assert.Equal("7", Run("1 + 2 * 3"));
            Assert.Equal("9", Run("(1 + 2) * 3"));
            // Operators of the same precedence run left to right: (1 + 2) - 3 gives 0, and (10 -
            // 2) + 1 gives 9.
            Assert.Equal("0", Run("1 + 2 - 3"));
            Assert.Equal("9", Run("10 - 2 + 1"));
            Assert.Equal("8", Run("8 / 2 * 2"));
            Assert.Equal("15", Run("0xFF & 0x0F"));
            Assert.Equal("16", Run("1 << 4"));
            Assert.Equal("1", Run("3 < 4"));
            Assert.Equal("0", Run("3 == 4"));
            // An unknown name and a zero divisor both clear the valid flag instead of throwing.
            Assert.Equal("invalid", Run("y + 1"));
            Assert.Equal("invalid", Run("1 / 0"));
        }

        [Fact]
        public void Conditions_pick_a_branch()
        {
            Assert.Equal("5", Run("(1) ? 5 : 6"));
            Assert.Equal("6", Run("(0) ? 5 : 6"));
            Assert.Equal("6", Run("(0 - 1) ? 5 : 6"));
            Assert.Equal("5", Run("1 < 2 ? 5 : 6"));
            Assert.Equal("6", Run("(1 ? 2 : 3) + 4"));
            Assert.Equal("invalid", Run("(0) ? 5"));
            Assert.Equal("invalid", Run("(u) ? 5 : 6"));
        }

        [Fact]
        public void Assignments_statement_lists_computed_indexes_and_SetValue()
        {
            Assert.Equal("3", Run("a = 1; b = a + 2"));
            // Chained assignment runs right to left: b = 7, then a = 7, so 7 - 7 + 3 gives 3. A
            // statement list yields the value of its last statement.
            Assert.Equal("3", Run("a = b = 7; a - b + 3"));
            Assert.Equal("5", Run("i = 2; a[i] = 5; a[i]"));
            // i still holds 2 from the previous Run, so q[i + 1] is stored as q[3].
            Assert.Equal("4", Run("q[i + 1] = 4; q[3]"));

            long Value;
            // Index expressions are computed before lookup, so a[1+1] finds the a[2] written
            // above.
            Assert.True(Values.GetValue(Processor, "a[1+1]", Flags, out Value));
            Assert.Equal(5L, Value);

            Assert.True(new Action("s").SetValue(Processor, Flags, new Action(9)));
            Assert.Equal("9", Run("s"));
        }

        [Fact]
        public void Action_strings_show_the_tree_and_what_is_left_unknown()
        {
            Assert.Equal("(1  +  2) *  3", new Action("(1+2)*3").GetActionString());
            Assert.Equal("a= 1; b= 2;", new Action("a = 1; b = 2").GetActionString());
            Assert.Equal("a= b= 3", new Action("a = b = 3").GetActionString());
            Assert.Equal("1  - (2  +  3)", new Action("1 - (2 + 3)").GetActionString());
            Run("x = 4");
            // With a processor, a fully known right side is folded, so y = x + 1 shows as y= 5
            // while x is 4. When any name is unknown, the whole expression stays symbolic, x
            // included.
            Assert.Equal("y= 5", new Action("y = x + 1").GetActionString(Processor, Flags));
            Assert.Equal("x  +  z", new Action("x + z").GetActionString(Processor, Flags));
        }

        [Fact]
        public void Built_in_functions_compute_and_nest()
        {
            Assert.Equal("12", Run("rev[3, 4]"));
            Assert.Equal("549755813887", Run("bit[0x7FFFFFFFFF, 0, 40]"));
            Assert.Equal("-128", Run("sgn[0x80, 8]"));
            Assert.Equal("10", Run("rng[15, 0, 10]"));
            Assert.Equal("15", Run("rng[bit[0xFF,0,3], 0, 100]"));
            // A call with too few parameters is invalid.
            Assert.Equal("invalid", Run("rev[1]"));
        }

        [Fact]
        public void Value_container_registers_globals_and_resets_them()
        {
            long Value;
            // A text without a value, such as h, still lets RegisterGlobals return true, but
            // GetValue on that name fails.
            Assert.True(Values.RegisterGlobals(Processor, new[] { "g = 4", "h" }, Flags, false));
            Assert.True(Values.GetValue(Processor, "g", Flags, out Value));
            Assert.Equal(4L, Value);
            Assert.False(Values.GetValue(Processor, "h", Flags, out Value));

            Values.RegisterGlobals(Processor, new[] { "c = 3" }, Flags, true);
            Run("g = 7; c = 9; l = 1");
            // After Reset, the global registered with false returns to its registered value and
            // the one registered with true keeps its latest value. Names set only by Run are gone.
            Values.Reset(Flags);
            Assert.Equal("4", Run("g"));
            Assert.Equal("9", Run("c"));
            Assert.Equal("invalid", Run("l"));

            Action Action;
            Assert.True(Values.GetAction(Processor, "g", Flags, out Action));
            Assert.Equal(4L, Action.Value);
            Assert.False(Values.GetAction(Processor, "g[u]", Flags, out Action));
            Assert.False(Values.GetValue(Processor, "g[u]", Flags, out Value));
        }

        [Fact]
        public void Value_container_refuses_unknown_names_unless_it_creates_them()
        {
            Values.CreateUnknownValues = false;
            // With creation off, assigning a new name stores nothing, so reading it afterwards is
            // invalid.
            Run("z = 1");
            Assert.Equal("invalid", Run("z"));
            long Value;
            Assert.False(Values.GetValue(Processor, "z", Flags, out Value));
        }

        [Fact]
        public void Concatenate_asks_the_processors_in_list_order()
        {
            Run("rev[3, 4] = 1");
            IFFunctionProcessor StandardFirst = new FunctionProcessorConcatenate2(new IFFunctionProcessor[] { new FunctionProcessorStandard2(), Values });
            // The container, asked first, answers with the stored 1, while with the standard
            // functions first the built-in answers 12. The overload without an out parameter
            // returns the long directly.
            Assert.Equal("1", Run("rev[3, 4]"));
            Assert.Equal(12L, Action.ProcessAction(StandardFirst, "rev[3, 4]", Flags));
        }
    }
}
