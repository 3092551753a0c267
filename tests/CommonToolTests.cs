/*
 * Tests three CommonTool pieces: the key-sequence password checker, a recipe parser and runner
 * that call a small Machine's attributed methods by the name in each recipe line, and the register
 * view model, which reads and writes through a RegisterTool built from delegates over a
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using CommonTool.Tool;
using CommonTool.Tool.Recipe;
using CommonTool.ViewModel;
using Xunit;

namespace Verification.Tests
{
    public class CommonToolTests
    {
        [Fact]
        public void PasswordCheckerReportsTheKeyThatCompletesThePassword()
        {
            var checker = new PasswordChecker("PXI");
            // Each Check returns true only for the key that completes "PXI".
            Assert.False(checker.Check(Key.P));
            Assert.False(checker.Check(Key.X));
            Assert.True(checker.Check(Key.I));
            // A wrong key in the middle starts over; it may itself begin the password again.
            Assert.False(checker.Check(Key.P));
            Assert.False(checker.Check(Key.P));
            Assert.False(checker.Check(Key.X));
            Assert.True(checker.Check(Key.I));
            Assert.False(checker.Check(Key.X));
            Assert.False(checker.Check(Key.I));
        }

        public class Machine
        {
            /// <summary>
            /// Records each call so the test can see their order and where a run stopped.
            /// </summary>
            public readonly List<string> calls = new List<string>();

            [RecipeAttribute("Write")]
            public void Write(int address, int value) => calls.Add($"Write {address} {value}");

            [RecipeAttribute("Check")]
            public bool Check(int expected) { calls.Add($"Check {expected}"); return expected != 0; }
        }

        private class CsvRecipeParser : RecipeParser
        {
            public CsvRecipeParser() : base(typeof(Machine)) { }
            /// <summary>
            /// Blank lines and lines starting with # yield no recipe, so "# setup" and the empty
            /// line are dropped.
            /// </summary>
            protected override bool IsSkip(string line) => string.IsNullOrWhiteSpace(line) || line.StartsWith("#");
            protected override object ParseParameterInternal(Type type, string param) => Convert.ChangeType(param, type, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void RecipeTextRunsItsCallsInOrderAndStopsAtAFalseReturn()
        {
            var machine = new Machine();
            var runner = new RecipeRunner(machine);
            // Each line is index, method name, then that method's parameters.
            runner.AddRecipes(new CsvRecipeParser().ParseRecipe("# setup\n0,Write,16,1\n1,Check,1\n\n2,Check,0\n3,Write,17,2"));

            // Check 0 returns false, so Run returns false and the final Write 17 2 never runs.
            Assert.False(runner.Run());
            Assert.Equal(new[] { "Write 16 1", "Check 1", "Check 0" }, machine.calls);
        }

        [Fact]
        public void RecipeParserReportsTheLineOfAWrongCall()
        {
            var parser = new CsvRecipeParser();
            var unknown = Assert.Throws<Exception>(() => parser.ParseRecipe("0,Write,1,2\n0,Erase,1"));
            Assert.Equal("Invalid function name : Erase at line 1", unknown.Message);
            // Write takes two parameters but only one is given.
            var count = Assert.Throws<Exception>(() => parser.ParseRecipe("0,Write,1"));
            Assert.StartsWith("Number of param is not correct(Expected = 2, Actual = 1)", count.Message);
        }

        [Fact]
        public void RegisterControlReadsAndWritesTheSelectedBank()
        {
            // Keyed by (bank, address), so a write under the wrong bank would miss the assert
            // below.
            var registers = new Dictionary<(int, byte), byte>();
            // -1 until SwitchBank is called.
            int bank = -1;
            var vm = new RegisterControlVM(new RegisterTool
            {
                NumberOfBank = 2,
                SwitchBank = b => bank = b,
                ReadRegister = a => registers.TryGetValue((bank, a), out var v) ? v : (byte)0,
                WriteRegister = (a, v) => registers[(bank, a)] = v,
            });
            Assert.Equal(new[] { "Bank 0", "Bank 1" }, Array.ConvertAll(vm.Banks, b => b.Name));

            vm.SelectedBank = 1;
            vm.Address = 0x10;
            vm.Value = 0x5A;
            vm.WriteRegisterCommand.Execute(null);
            // Cleared so that 0x5A can only come back through the read.
            vm.Value = 0;
            vm.ReadRegisterCommand.Execute(null);
            Assert.Equal(0x5A, vm.Value);
            Assert.Equal(0x5A, registers[(1, 0x10)]);
        }
    }
}
