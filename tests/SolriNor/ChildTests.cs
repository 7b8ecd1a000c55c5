using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SolriNor;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Runs the test collections by name, so that "Child processes" runs before "Program", whose
/// in-process program holds the TCP and remoting ports from its start on.
/// </summary>
public class CollectionsByName : ITestCollectionOrderer
{
    public System.Collections.Generic.IEnumerable<ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<ITestCollection> collections)
    {
        return System.Linq.Enumerable.OrderBy(collections, c => c.DisplayName, StringComparer.Ordinal);
    }
}

/// <summary>
/// The jobs whose test runs the program in a child process: the program ends, a second one
/// starts, or the answer depends on the program being the process's entry assembly.
/// </summary>
[Collection("Child processes")]
public class ChildTests
{
    [Fact]
    public void ASecondStartOpensNoSecondWindow()
    {
        Process first = ProgramFixture.StartChild("SolriNor.exe", "", "{\"SilentMode\":true}");
        try
        {
            Assert.True(SpinWait.SpinUntil(() =>
            {
                using (SpecialServices.SingleProgramInstance probe = new SpecialServices.SingleProgramInstance("x5k6yz"))
                    return !probe.IsSingleInstance;
            }, 30000));
            Process second = ProgramFixture.StartChild("SolriNor.exe", "", "{\"SilentMode\":true}");
            Assert.Contains("already running", ProgramFixture.Output(second, 30));
            Assert.False(first.HasExited);
        }
        finally
        {
            first.Kill();
        }
    }

    [Fact]
    public void ExitSavesTheStateOrWarnsWhenLockedAndEndsTheProcess()
    {
        string state = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serstate.json");
        foreach (string settings in new[] { "{}", "{\"ScanLocked\":true}", "{\"ScanLocked\":true,\"SilentMode\":true}" })
        {
            File.Delete(state);
            string output = ProgramFixture.Output(ProgramFixture.StartChild("Tests.exe", "", settings));
            Assert.Contains("EXIT", output);
            Assert.DoesNotContain("MAIN RETURNED", output);
            Assert.Equal(settings == "{}", File.Exists(state));
            Assert.Equal(settings == "{\"ScanLocked\":true}", output.Contains("The scan is locked: the state was not saved."));
        }
    }

    [Fact]
    public void TheRemotingPortGivesTheProgramsVersion()
    {
        Process program = ProgramFixture.StartChild("SolriNor.exe", ProgramFixture.Devices, "{\"SilentMode\":true}");
        try
        {
            string version = typeof(SerialModForm).Assembly.GetName().Version.ToString();
            string answer = null;
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try { answer = Remote.Object().GetSerialModuleVersion(); }
                catch (Exception) { Thread.Sleep(200); }
                return answer != null;
            }, 30000));
            Assert.Equal(version, answer);
            Assert.Equal(version, Remote.Object().GetObject("SerialModuleRevision"));
        }
        finally
        {
            program.Kill();
            program.WaitForExit();
        }
    }
}
