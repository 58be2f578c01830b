/*
 * Drives Runner.Main end to end and checks the lines it prints. RunFixture runs Main once, and
 * every Fact shares those captured lines through IClassFixture; tests needing other settings call
 * Run themselves. Run swaps the Console writers for string writers around Main. Line finds the one
 * output line that starts with a method name and the settings, and its prefix assumes Main prints
 * them as Size, DataType, FillType, StrideSize.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using Xunit;
using Runner = QgOne.Core.Runner;
using TestMethodAttribute = QgOne.Core.TestMethodAttribute;

namespace Cache_Test.Tests {
  /// <summary>
  /// Runs Main once over two sizes and three data types; n032 holds too few items for the unrolled
  /// loops that read sixteen a pass.
  /// </summary>
  public class RunFixture {
    public readonly string[] sizes = { "n032", "k004" };
    public readonly string[] dataTypes = { "IntArray", "ListInt", "LongArray" };
    public readonly int exitCode;
    public readonly string[] lines;

    public RunFixture() {
      string error;
      // Sequential fill and a single stride size keep this run at six specs; the error text is
      // dropped.
      exitCode = RunnerTests.Run(out lines, out error, "Size=" + string.Join(",", sizes),
        "DataType=" + string.Join(",", dataTypes), "FillType=Sequential", "StrideSize=n064");
    }
  }

  public class RunnerTests : IClassFixture<RunFixture> {
    readonly RunFixture run;

    public RunnerTests(RunFixture run) {
      this.run = run;
    }

    /// <summary>
    /// Both writers are restored in finally, so a throwing Main still leaves the Console as it was,
    /// and lines and error still hold what was printed before the throw.
    /// </summary>
    internal static int Run(out string[] lines, out string error, params string[] args) {
      TextWriter output = Console.Out;
      TextWriter errorOutput = Console.Error;
      StringWriter captured = new StringWriter();
      StringWriter capturedError = new StringWriter();
      Console.SetOut(captured);
      Console.SetError(capturedError);
      try {
        return Runner.Main(args);
      }
      finally {
        Console.SetOut(output);
        Console.SetError(errorOutput);
        // RemoveEmptyEntries drops the empty piece after the last newline, so a run that prints
        // nothing gives an empty array.
        lines = captured.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        error = capturedError.ToString();
      }
    }

    static string[] TestMethods(Type type) {
      return type.GetMethods().Where(m => m.IsDefined(typeof(TestMethodAttribute))).Select(m => m.Name).ToArray();
    }

    string Line(string method, string size, string dataType) {
      string start = method + " Size=" + size + " DataType=" + dataType + " FillType=Sequential StrideSize=n064 ";
      // Assert.Single fails when the line is missing and also when a method ran twice for one
      // spec.
      return Assert.Single(run.lines, l => l.StartsWith(start));
    }

    static void AssertTimed(string line) {
      // Mirrors the F3 format: digits, a point, exactly three decimals, then ms at the end, which
      // no failed line has.
      Assert.Matches(@" \d+\.\d{3} ms$", line);
    }

    [Fact]
    public void EveryTestMethodRunsOncePerSpec() {
      Assert.Equal(0, run.exitCode);
      // 32 methods over 2 sizes × 3 data types means 192 lines are looked up below.
      Assert.Equal(32, TestMethods(typeof(Loops)).Length + TestMethods(typeof(ReadBuffer)).Length);
      foreach (string size in run.sizes) {
        foreach (string dataType in run.dataTypes) {
          foreach (Type type in new Type[] { typeof(Loops), typeof(ReadBuffer) }) {
            foreach (string method in TestMethods(type)) {
              Line(type.Name + "." + method, size, dataType);
            }
          }
        }
      }
    }

    [Fact]
    public void SettingNotNamedTakesEveryValueOfItsEnum() {
      string[] lines;
      string error;

      Assert.Equal(0, Run(out lines, out error, "Size=n004", "DataType=ByteArray", "StrideSize=n004"));
      // The fourth space-separated field is FillType, after the method name, Size and DataType;
      // Distinct keeps first-seen order, so the enum's declared order is expected.
      Assert.Equal(new[] { "FillType=Sequential", "FillType=Random", "FillType=Stride" },
        lines.Select(l => l.Split(' ')[3]).Distinct());
    }

    /// <summary>
    /// The first row names an unknown setting, the second an unknown value; either way Main must
    /// return nonzero, print nothing to Out and write one error line naming the bad part.
    /// </summary>
    [Theory]
    [InlineData("Sizes=k004", "Sizes")]
    [InlineData("Size=k004,k008", "k008")]
    public void BadSettingIsRefusedBeforeAnythingRuns(string setting, string named) {
      string[] lines;
      string error;

      Assert.NotEqual(0, Run(out lines, out error, "DataType=ByteArray", "FillType=Sequential", "StrideSize=n004",
        setting));
      Assert.Empty(lines);
      Assert.Contains(named, Assert.Single(error.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)));
    }

    [Fact]
    public void SharedBufferIsMadeOncePerSpecAndUnsharedOncePerMethod() {
      // Six specs here, so 6 SharedBuffer lines and 17 × 6 = 102 UnsharedBuffer lines are
      // expected.
      int specs = run.sizes.Length * run.dataTypes.Length;

      Assert.Equal(specs, run.lines.Count(l => l.StartsWith("SharedBuffer.Create ")));
      // 15 Unshared_ loop styles and the 2 reads of ReadBuffer take an UnsharedBuffer.
      Assert.Equal(17 * specs, run.lines.Count(l => l.StartsWith("UnsharedBuffer.Create ")));
    }

    [Fact]
    public void LoopStylesAreTimedOnTheirTypeAndFailOnOthers() {
      foreach (string method in TestMethods(typeof(Loops))) {
        // The style is the name after its first underscore, so Unshared_For4_Unroll4 gives
        // For4_Unroll4. The Long style fits LongArray, _List styles fit ListInt and the rest fit
        // IntArray.
        string style = method.Substring(method.IndexOf('_') + 1);
        string fits = style == "For4_Unroll4_Long" ? "LongArray" : style.EndsWith("_List") ? "ListInt" : "IntArray";
        foreach (string dataType in run.dataTypes) {
          string line = Line("Loops." + method, "k004", dataType);
          if (dataType == fits) {
            AssertTimed(line);
          }
          else {
            Assert.EndsWith(" failed: " + style + " called with wrong type " + dataType, line);
          }
        }
      }
      // n032 holds 8 ints or 4 longs: four reads a pass fit, sixteen don't.
      AssertTimed(Line("Loops.Shared_For4_Unroll1", "n032", "IntArray"));
      // An int array overrun reports the array-bounds message and a List<int> the range message,
      // which lets each data type's failure be told apart.
      Assert.EndsWith(" failed: Index was outside the bounds of the array.",
        Line("Loops.Unshared_For4_Unroll4", "n032", "IntArray"));
      Assert.Contains(" failed: Index was out of range.", Line("Loops.Shared_For4_Unroll4_List", "n032", "ListInt"));
      Assert.Contains(" failed: Index was outside", Line("Loops.Shared_For4_Unroll4_Long", "n032", "LongArray"));
    }

    [Fact]
    public void DependentReadsAreTimedOverIntArrayAndListInt() {
      foreach (string method in TestMethods(typeof(ReadBuffer))) {
        // Both dependent reads must succeed at k004 on the int array and on the list.
        AssertTimed(Line("ReadBuffer." + method, "k004", "IntArray"));
        AssertTimed(Line("ReadBuffer." + method, "k004", "ListInt"));
      }
    }
  }
}
