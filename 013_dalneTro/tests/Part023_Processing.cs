using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using OBRIVIA.Web;
using Xunit;

namespace dalneTro.Tests
{
    // Process chains run by name from the processes of the configuration database. The test
    // processes are made through sysProcess and removed afterwards: stored procedure steps call
    // aDemo, a JavaScript step hands its code to the client, and a DLL step calls
    // SendinBlue.HelpDemo, which fails while the SendinBlue integration is off.
    [Collection("TestConfToken Collection")]
    public class Part023_Processing
    {
        /// <summary>
        /// Every test in the "TestConfToken Collection" shares this token, so these tests make
        /// their own process rows instead of changing its settings.
        /// </summary>
        private readonly ConfToken _conftoken = GlobalVars.ConfToken;

        /// <summary>
        /// Adds the row to the list before the insert is asserted, so the test's finally deletes it
        /// even when an insert fails and ends the test.
        /// </summary>
        private void Process(List<EntityObject> made, string name, int typeId, string before = null, string after = null, string stored = null, string className = null, string methodName = null, string code = null)
        {
            var process = new EntityObject("sysProcess", _conftoken);
            process["ProcessName"] = name;
            process["TypeId"] = typeId;
            process["ConnStringId"] = "ConfConnectionString";
            process["BeforeExec"] = before;
            process["AfterExec"] = after;
            process["StoredName"] = stored;
            process["ClassName"] = className;
            process["MethodName"] = methodName;
            process["Code"] = code;
            made.Add(process);
            Assert.True(process.Insert(), process.LastException?.Message);
        }

        [Fact]
        public void AChainRunsUpToItsClientCodeAndGoesOnFromThere()
        {
            var processes = new List<EntityObject>();
            try
            {
                Process(processes, "Part023.before", 0, stored: "aDemo");
                // The JavaScript step (type 3) names a before and an after step, so a chain has
                // three links around the client code.
                Process(processes, "Part023.chain", 3, before: "Part023.before", after: "Part023.after", code: "obrivia.done();");
                Process(processes, "Part023.after", 0, stored: "aDemo");

                var manager = new ProcessManager("Part023.chain", _conftoken);
                // The run stops at the JavaScript step: the before step has run, the code goes
                // back to the client, and LastProcessName is where a later run picks up.
                ProcessManager.ProcessHelper result = manager.runProcessChain(null);
                Assert.True(result.Success, result.LastException?.Message);
                Assert.Equal("Part023.chain", result.LastProcessName);
                Assert.Equal("obrivia.done();", result.JSCode);

                // Resuming from the returned name runs only what follows, the after step, which
                // has no client code to return.
                result = manager.runProcessChain(null, null, result.LastProcessName);
                Assert.True(result.Success, result.LastException?.Message);
                Assert.Equal("Part023.after", result.LastProcessName);
                Assert.Null(result.JSCode);
            }
            finally
            {
                processes.ForEach(p => p.Delete());
            }
        }

        [Fact]
        public void AFailingStepStopsTheChainWithItsError()
        {
            var processes = new List<EntityObject>();
            try
            {
                // A DLL step (type 1) on HelpDemo fails while the SendinBlue integration is off,
                // so the chain never reaches the JavaScript step and no code is returned.
                Process(processes, "Part023.failing", 1, className: "OBRIVIA.SendinBlue", methodName: "HelpDemo");
                Process(processes, "Part023.stopped", 3, before: "Part023.failing", code: "obrivia.done();");

                ProcessManager.ProcessHelper result = new ProcessManager("Part023.stopped", _conftoken).runProcessChain(null);
                Assert.False(result.Success);
                Assert.Equal("Part023.failing", result.LastProcessName);
                Assert.Equal("Integration is not active or apikey not found", result.LastException.Message);
                Assert.Null(result.JSCode);

                // A name with no process row also fails, and its message names the missing
                // process.
                result = new ProcessManager("Part023.missing", _conftoken).runProcessChain(null);
                Assert.False(result.Success);
                Assert.Contains("Part023.missing", result.LastException.Message);
            }
            finally
            {
                processes.ForEach(p => p.Delete());
            }
        }
    }
}
