/*
 * End-to-end tests that run the copied GenericServiceHost.exe and Tests.exe as child processes.
 * They check exit codes, both output streams, the config file, the log file and the sc folder.
 * GenericServiceHost.exe is expected to fail at the licence check for install and plain start, so
 * install, start and stop are exercised through Tests.exe.
 */
namespace RentaRel.GenericServiceHost.Tests
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Threading;
  using System.Threading.Tasks;

  using Xunit;

  /// <summary>
  /// One test a job, each running the built program as a user runs it.
  /// </summary>
  public class JobTests
  {
    private const String c_host = "GenericServiceHost.exe";
    private const String c_behindLicense = "Tests.exe";

    [Fact]
    public void VersionPrintsTheFileVersionAlone()
    {
      var run = new App().Run(c_host, "--version");

      Assert.Equal(0, run.ExitCode);
      // The whole output must be one four-part version number followed by a line end.
      Assert.Matches(@"^\d+\.\d+\.\d+\.\d+\r?\n$", run.Output);
    }

    [Fact]
    public async Task WaitFlagsAreRemovedBeforeTheCommand()
    {
      var app = new App();
      var stopwatch = Stopwatch.StartNew();
      // Both runs share one copy and run at once; only the run with the 20 flag is expected to
      // account for the 20 seconds checked at the end.
      var waitTwenty = Task.Run(() => app.Run(c_host, "hello --waitAtStart20 b"));
      var waitEnter = app.Run(c_host, "hello --waitAtStart a");

      // The ENTER prompt is answered by the empty line App.Run writes, and "a" and "b" reaching
      // the command show that the wait flags were removed first.
      Assert.Contains("hit ENTER to start", waitEnter.Error);
      Assert.Contains("hello a\n", waitEnter.Output);
      Assert.Contains("hello b\n", (await waitTwenty).Output);
      Assert.True(stopwatch.Elapsed >= TimeSpan.FromSeconds(20));
    }

    [Fact]
    public void ValidationStopsOnAnErrorAndPrintsEveryResult()
    {
      var app = new App();
      // Renaming the key in the copy's config leaves the required applicationName setting missing,
      // which should give an Error.
      File.WriteAllText(app.Config, File.ReadAllText(app.Config).Replace("\"applicationName\"", "\"unused\""));

      // Node settings: "!!!" is expected to fail the serviceName pattern, while activeProfile
      // "Other" should give only a Warning.
      var run = app.Run(c_host, "", "serviceName=!!!", "activeProfile=Other");

      Assert.Contains("Error: appSettings:applicationName", run.Output);
      Assert.Contains("Error: appSettings:serviceName", run.Output);
      Assert.Contains("Warning: appSettings:activeProfile", run.Output);
      // An Error result is expected to stop the run before the licence check and wait for ENTER.
      Assert.Contains("Hit ENTER to quit...", run.Error);
      Assert.DoesNotContain("LicenseException", run.Error);
    }

    [Fact]
    public void CustomCommandsRunWithTheirArguments()
    {
      var app = new App();
      var succeeds = app.Run(c_host, "hello a \"b  c\"");
      // The command is declared through a node setting that ReplaceConfiguration copies into
      // appSettings. "false" exits non-zero and a missing program cannot start; both should end
      // with exit code 1.
      var fails = app.Run(c_host, "fail", "customCommand:fail=false");
      var cannotRun = app.Run(c_host, "missing", "customCommand:missing=/nonexistent/program");

      Assert.Equal(0, succeeds.ExitCode);
      Assert.Contains("hello a b  c\n", succeeds.Output);
      Assert.Equal(1, fails.ExitCode);
      Assert.Equal(1, cannotRun.ExitCode);
      Assert.Contains("ERROR: custom command missing cannot run /nonexistent/program", cannotRun.Error);
    }

    [Fact]
    public void StartsReachTheLicenceCheckWhichRefuses()
    {
      var app = new App();
      var install = app.Run(c_host, "service install");
      // Install is expected to leave no log file; only the plain start that follows writes one.
      Assert.False(File.Exists(Path.Combine(app.Folder, "GenericServiceHost.log")));

      var start = app.Run(c_host, "", "activeProfile=Other");

      foreach (var run in new[] { install, start })
      {
        Assert.Contains("GenericServiceHost [Wersja:", run.Output);
        Assert.Contains("LicenseException: No licence for component UH", run.Error);
        Assert.NotEqual(0, run.ExitCode);
      }

      Assert.Contains("Warning: appSettings:activeProfile", start.Output);
      // The node setting must be written into the copy's config file, not just held in memory.
      Assert.Contains("key=\"activeProfile\" value=\"Other\"", File.ReadAllText(app.Config));
      Assert.Contains("GenericServiceHost [Wersja:", File.ReadAllText(Path.Combine(app.Folder, "GenericServiceHost.log")));
      // The refusal comes before any sc call, so no service folder may exist.
      Assert.False(Directory.Exists(app.ServiceFolder));
    }

    [Fact]
    public void ServiceInstallsAndUninstallsThroughSc()
    {
      var app = new App();

      Assert.Equal(0, app.Run(c_behindLicense, "service install").ExitCode);
      // The sc found first on PATH is expected to record binPath under SC_HOME, and that path must
      // be the copied Tests.exe.
      Assert.Equal(Path.Combine(app.Folder, c_behindLicense), File.ReadAllText(Path.Combine(app.ServiceFolder, "binPath")).Trim());
      // A second install of the same service should fail, with the sc command line in standard
      // error.
      Assert.Contains("sc create GenericServiceHost", app.Run(c_behindLicense, "service install").Error);
      Assert.Contains("sc stop GenericServiceHost", app.Run(c_behindLicense, "stop").Error);
      Assert.Equal(0, app.Run(c_behindLicense, "service uninstall").ExitCode);
      Assert.False(Directory.Exists(app.ServiceFolder));
    }

    [Fact]
    public void ServiceRunsUnderMonoServiceUntilSigterm()
    {
      var app = new App();
      String log = Path.Combine(app.Folder, "Tests.log");
      app.Run(c_behindLicense, "service install");

      // start and stop return once sc is done, so the log is polled for the status lines.
      Assert.Equal(0, app.Run(c_behindLicense, "start").ExitCode);
      WaitFor(log, "status: Started");
      Assert.Equal(0, app.Run(c_behindLicense, "stop").ExitCode);
      WaitFor(log, "status: Stopped");

      // Started, Stopping and Stopped must appear on successive lines, the order
      // HostService.OnStop keeps.
      Assert.Matches("status: Started.*\n.*status: Stopping.*\n.*status: Stopped", File.ReadAllText(log));
    }

    /// <summary>
    /// Polls every 200 ms for at most 100 tries, about 20 seconds, and returns silently on timeout,
    /// leaving the next assertion to fail.
    /// </summary>
    private static void WaitFor(String a_file, String a_text)
    {
      for (Int32 i = 0; i < 100 && !(File.Exists(a_file) && File.ReadAllText(a_file).Contains(a_text)); i++)
      {
        Thread.Sleep(200);
      }
    }
  }
}
