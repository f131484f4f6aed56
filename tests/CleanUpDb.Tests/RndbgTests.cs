using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drararel.RahavardNovin.Tools.CleanUpDb;
using Stubs;
using Xunit;

namespace CleanUpDb.Tests
{
    public class RndbgTests
    {
        // UDP port 1434 can be bound once, so the stand-in starts once for all tests.
        static RndbgTests()
        {
            SqlServerStandIn.Start();
        }

        [Fact]
        public void RunsEveryBatchInOrderThenWaitsForEnter()
        {
            int before = SqlServerStandIn.Batches.Count;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(Environment.NewLine));
            Console.SetOut(output);

            Rndbg.Main(new string[0]);

            List<string> lines = output.ToString().TrimEnd().Split(Environment.NewLine).ToList();
            int at = lines.IndexOf("Run 22 Script(s)...");
            Assert.True(at >= 0);
            // The PRINT of the first batch is echoed, word for word, before that batch is counted.
            int echo = lines.FindIndex(l => l.StartsWith("'Start Time:'"));
            Assert.True(echo > at);
            at = echo;
            for (int i = 1; i <= 22; i++)
            {
                int next = lines.IndexOf(string.Format("Run Script {0} Successfully.", i));
                Assert.True(next > at, "Run Script " + i);
                at = next;
            }
            Assert.Equal("Press Enter to quit.", lines.Last());

            List<string> batches = SqlServerStandIn.Batches.Skip(before).ToList();
            Assert.Equal(22, batches.Count);
            Assert.StartsWith("PRINT 'Start Time:'", batches[0]);
            Assert.Equal(new[] { 0, 5, 9, 20 }, Enumerable.Range(0, 22).Where(i => batches[i].Contains("PRINT 'Start Shrink")));
            Assert.Contains("PRINT 'End Time:'", batches[21]);
            Assert.DoesNotContain(batches, b => b.Split('\n').Any(l => l.StartsWith("GO", StringComparison.OrdinalIgnoreCase)));
        }

        [Fact]
        public void FirstArgumentReplacesTheServer()
        {
            int before = SqlServerStandIn.Batches.Count;
            Console.SetIn(new StringReader(Environment.NewLine));

            Assert.ThrowsAny<Exception>(() => Rndbg.Main(new[] { "no-such-host.invalid" }));
            Assert.Equal(before, SqlServerStandIn.Batches.Count);
        }
    }
}
