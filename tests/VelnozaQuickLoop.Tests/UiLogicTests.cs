/*
 * Tests the configuration tool's logic that runs without WPF. The first test loads a source CSV
 * into a tree and checks the wildcard tag filters against it. The second checks that the
 * advanced-settings validator stays invalid after non-numeric input.
 */
using System;
using System.IO;
using System.Linq;
using Velnoza.Base.FilterFunction;
using Velnoza.QuickLoop.UI;
using Velnoza.QuickLoop.UI.FilterFunction;
using Velnoza.QuickLoop.UI.TreeStructure;
using Xunit;

namespace VelnozaQuickLoop.Tests
{
    /// <summary>
    /// The configuration tool's logic that runs without WPF.
    /// </summary>
    public class UiLogicTests
    {
        [Fact]
        public void SourceFileTreeAndFiltersFindTheMatchingItemIds()
        {
            string source = Path.GetTempFileName();
            // Group G1 contributes Ch1.G1_Dev2.Energy and Temp. The [Device] row has one column
            // fewer than the others.
            File.WriteAllText(source, "[Root],,,,,\n[Channel],Ch1,,,,\n[Device],Ch1,,Dev1,,\n[Tag],Ch1,,Dev1,Energy,\"Heat, kWh\"\n"
                + "[Group],Ch1,G1,,,\n[Device],Ch1,G1,Dev2,\n[Tag],Ch1,G1,Dev2,Energy,\n[Tag],Ch1,G1,Dev2,Temp\n");
            var loader = new TreeSourceFileLoader { SourceFile = source, Branch = new Branch(true) };
            loader.Load();
            var filters = new FilterFunctions();

            // A pattern with three dot-separated parts counts as a Tag filter.
            Assert.Equal(FilterTypes.Tag, filters.TagsFilterType("*.*.Energy"));
            // "*" matches a whole part, including "G1_Dev2". The results are sorted because the
            // order of the matches is not asserted.
            Assert.Equal(new[] { "Ch1.Dev1.Energy", "Ch1.G1_Dev2.Energy" }, filters.SearchMatchedByFilterTag("*.*.Energy", loader.Branch).OrderBy(t => t));
            Assert.Equal(new[] { "Ch1.G1_Dev2.Temp" }, filters.SearchMatchedByFilterTag("*.G1_Dev2.Temp", loader.Branch));
            Assert.Equal(new[] { "Ch1.Dev1.Energy", "Ch1.G1_Dev2.Energy" }, filters.SearchMatchedByFilterTag("Ch1.*.Energy", loader.Branch).OrderBy(t => t));
        }

        [Fact]
        public void AdvancedSettingsStayInvalidAfterNonNumericInput()
        {
            var validator = new InputValidator();
            validator.PropertyChanged += (sender, e) => { };
            validator.arrayLimit = "5";
            validator.arrayBoundCharIndex = "1";
            Assert.True(validator.advancedValid());

            // Each non-numeric value throws, ArgumentException for arrayLimit and
            // ApplicationException for the index, and advancedValid then stays false.
            Assert.Throws<ArgumentException>(() => validator.arrayLimit = "five");
            Assert.False(validator.advancedValid());
            validator.arrayLimit = "5";
            Assert.Throws<ApplicationException>(() => validator.arrayBoundCharIndex = "one");
            // Still false, even though arrayLimit was set back to "5", because the index is now
            // invalid.
            Assert.False(validator.advancedValid());
        }
    }
}
