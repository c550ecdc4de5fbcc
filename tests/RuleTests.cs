/*
 * Unit tests run inside the test process against the project's classes: command parsing, exception
 * unwrapping, logger levels and the unknown-command rule.
 */
namespace RentaRel.GenericServiceHost.Tests
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  using RentaRel.GenericServiceHost.Configuration;
  using RentaRel.GenericServiceHost.Logging;

  using Xunit;

  /// <summary>
  /// The rules the jobs rest on, through the project's own classes.
  /// </summary>
  public class RuleTests
  {
    [Theory]
    [InlineData("", false)]
    [InlineData("service install", true)]
    [InlineData("service uninstall", true)]
    [InlineData("service install x", false)]
    [InlineData("service foo", false)]
    [InlineData("start", true)]
    [InlineData("stop", true)]
    public void ServiceControlIsOnlyTheExactCommands(String a_commandLine, Boolean a_serviceControl)
    {
      // A null custom command list is expected to be accepted and to declare no custom commands.
      var handler = new CommandLineArgumentsHandler(a_commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), null);

      Assert.Equal(a_serviceControl, handler.ServiceControlCommand());
      Assert.False(handler.CustomCommand());
    }

    [Fact]
    public void CustomCommandIsFlaggedWithItsArguments()
    {
      var declared = new CommandLineArgumentsHandler(new[] { "run", "a", "b" }, new[] { "run" });
      var undeclared = new CommandLineArgumentsHandler(new[] { "walk" }, new[] { "run" });

      Assert.True(declared.CustomCommand());
      // ArgumentCount counts only the words after the command name, two for "run a b".
      Assert.Equal(2, declared.ConsoleArguments.ArgumentCount);
      Assert.Equal(new[] { "a", "b" }, declared.ConsoleArguments.CommandArgs);
      Assert.False(undeclared.CustomCommand());
      // An undeclared command still parses but carries no CommandArgs.
      Assert.Empty(undeclared.ConsoleArguments.CommandArgs);
    }

    [Fact]
    public void UnwrapGivesEachInnerExceptionOrTheExceptionItself()
    {
      var first = new InvalidOperationException();
      var second = new ArgumentException();
      var plain = new TimeoutException();

      // The nested aggregate is flattened into a single list in order, first then second.
      Assert.Equal(new Exception[] { first, second }, Host.UnwrapAggregateException(new AggregateException(first, new AggregateException(second))));
      Assert.Equal(new Exception[] { plain }, Host.UnwrapAggregateException(plain));
    }

    [Fact]
    public void LoggersWriteAtTheirLevelAndInfoByDefault()
    {
      // Only "quiet" has a level; "other" falls back to Info, so its Debug line must not appear.
      var adapter = new RentaRelLogLoggerFactoryAdapter(new Dictionary<String, Framework.Log.LogLevel> { { "quiet", Framework.Log.LogLevel.Warn } });
      var error = new StringWriter();
      TextWriter original = Console.Error;
      // The loggers are expected to write to standard error here, so Console.Error is captured,
      // and the finally block restores it for later tests.
      Console.SetError(error);
      try
      {
        adapter.GetLogger("quiet").Info("quiet info");
        adapter.GetLogger("quiet").Warn("quiet warn");
        adapter.GetLogger("other").Debug("other debug");
        adapter.GetLogger("other").Info("other info");
      }
      finally
      {
        Console.SetError(original);
      }

      Assert.DoesNotContain("quiet info", error.ToString());
      Assert.Contains("[WARN]  quiet - quiet warn", error.ToString());
      Assert.DoesNotContain("other debug", error.ToString());
      Assert.Contains("[INFO]  other - other info", error.ToString());
    }

    [Fact]
    public void StartRejectsAnUnknownCommand()
    {
      var handler = new CommandLineArgumentsHandler(new[] { "frobnicate" }, null);

      // Null callbacks are enough because an unknown command throws before any callback or sc
      // call; the message must carry the whole argument line.
      var error = Assert.Throws<ArgumentException>(() => new Host(CustomConfiguration.Create()).Start(handler.ConsoleArguments, null, null, null));
      Assert.Contains("frobnicate", error.Message);
    }
  }
}
