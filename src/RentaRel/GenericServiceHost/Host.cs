/*
 * Decides from the parsed command line what the process does. With no command it runs the service,
 * either under the Windows service control manager or interactively until ENTER. "service
 * install", "service uninstall", "start" and "stop" become one or two sc calls, which run only
 * with administrator rights. A custom command maps a configured name to a program, which is run
 * with its fixed arguments plus the caller's quoted ones. The caller supplies the started,
 * stopping and stopped callbacks, and the nested ServiceBase invokes them.
 */
namespace RentaRel.GenericServiceHost
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Linq;
  using System.Reflection;
  using System.ServiceProcess;

  using RentaRel.GenericServiceHost.Commands;
  using RentaRel.GenericServiceHost.Configuration;
  using RentaRel.GenericServiceHost.Utils;

  /// <summary>
  /// Runs the service, controls it through sc, and runs the configured custom commands.
  /// </summary>
  public class Host
  {
    private readonly CustomConfiguration m_configuration;

    public Host(CustomConfiguration a_configuration)
    {
      m_configuration = a_configuration;
    }

    public String[] GetCustomCommands()
    {
      return m_configuration.CustomCommands.Keys.ToArray();
    }

    public Boolean HandleCustomCommand(ConsoleArguments a_arguments)
    {
      // Split at the first space only: a value "tool -x -y" gives program "tool" and the fixed
      // argument string "-x -y", and a value without a space gives just the program. The
      // dictionary indexer throws KeyNotFoundException for an undeclared name.
      String[] commandLine = m_configuration.CustomCommands[a_arguments.Command].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
      // Fixed arguments are kept verbatim, while each caller argument goes through QuoteArgument;
      // the tests expect "b  c" to arrive as one argument with both spaces.
      String arguments = String.Join(" ", commandLine.Skip(1).Concat(a_arguments.CommandArgs.Select(WindowsUserAccessControl.QuoteArgument)));
      try
      {
        using (Process process = Process.Start(new ProcessStartInfo(commandLine[0], arguments) { UseShellExecute = false }))
        {
          process.WaitForExit();
          // Only exit code 0 counts as success; a failing program gives false rather than an
          // exception.
          return process.ExitCode == 0;
        }
      }
      catch (Win32Exception ex)
      {
        // Process.Start throws Win32Exception when the program cannot be started, for example a
        // missing file; it is rethrown naming both the command and the program.
        throw new CustomCommandException($"custom command {a_arguments.Command} cannot run {commandLine[0]}: {ex.Message}", ex);
      }
    }

    public void Start(ConsoleArguments a_arguments, Action a_started, Action a_stopped, Action a_stopping)
    {
      // No command means this process is the service itself.
      if (a_arguments.Command == null)
      {
        RunService(new HostService(m_configuration.ServiceName, a_started, a_stopped, a_stopping));
        return;
      }

      String serviceName = m_configuration.ServiceName;
      String[] scCommands;
      // Command and subcommand are matched together, so "service install" needs both words;
      // "start" and "stop" reach the default case whatever their subcommand is.
      switch (a_arguments.Command + " " + a_arguments.SubCommand)
      {
        case "service install":
          // create records the entry assembly's path as binPath with automatic start; sc wants a
          // space after each "name=". The description is set by a second sc call.
          scCommands = new[]
          {
            $"create {serviceName} binPath= \"{Assembly.GetEntryAssembly().Location}\" DisplayName= \"{m_configuration.DisplayName}\" start= auto",
            $"description {serviceName} \"{m_configuration.Description}\""
          };
          break;
        case "service uninstall":
          scCommands = new[] { "delete " + serviceName };
          break;
        default:
          if (a_arguments.Command != "start" && a_arguments.Command != "stop")
          {
            throw new ArgumentException("Unknown command: " + String.Join(" ", a_arguments.Args), nameof(a_arguments));
          }

          scCommands = new[] { a_arguments.Command + " " + serviceName };
          break;
      }

      // Without elevation the work passes to an elevated rerun and this process returns without
      // calling sc. A false result from RerunAsAdministrator becomes UnauthorizedAccessException.
      if (!WindowsUserAccessControl.IsAdministrator)
      {
        if (!WindowsUserAccessControl.RerunAsAdministrator())
        {
          throw new UnauthorizedAccessException("Service control needs an administrator.");
        }

        return;
      }

      // Runs in order, and the first non-zero sc exit throws, so a failed create skips the
      // description call.
      foreach (String scCommand in scCommands)
      {
        RunSc(scCommand);
      }
    }

    public static IEnumerable<Exception> UnwrapAggregateException(Exception a_exception)
    {
      var aggregate = a_exception as AggregateException;
      // Flatten lifts nested aggregates, so AggregateException(a, AggregateException(b)) gives a
      // then b; any other exception comes back alone in a one-element array.
      return aggregate == null ? new[] { a_exception } : aggregate.Flatten().InnerExceptions;
    }

    private static void RunService(HostService a_service)
    {
      // Non-interactive means the service control manager started the process; ServiceBase.Run
      // blocks until the service stops.
      if (!Environment.UserInteractive)
      {
        ServiceBase.Run(a_service);
        return;
      }

      // Interactively, the same OnStart and OnStop path runs around a console wait, so the
      // callbacks fire in the same order as under the service manager.
      a_service.StartInteractive();
      Console.WriteLine("Hit ENTER to stop...");
      Console.ReadLine();
      a_service.StopInteractive();
    }

    private static void RunSc(String a_arguments)
    {
      using (Process sc = Process.Start(new ProcessStartInfo("sc", a_arguments) { UseShellExecute = false }))
      {
        sc.WaitForExit();
        if (sc.ExitCode != 0)
        {
          throw new InvalidOperationException($"sc {a_arguments} failed with exit code {sc.ExitCode}");
        }
      }
    }

    private class HostService : ServiceBase
    {
      private readonly Action m_started;
      private readonly Action m_stopped;
      private readonly Action m_stopping;

      public HostService(String a_serviceName, Action a_started, Action a_stopped, Action a_stopping)
      {
        ServiceName = a_serviceName;
        m_started = a_started;
        m_stopped = a_stopped;
        m_stopping = a_stopping;
      }

      public void StartInteractive()
      {
        OnStart(new String[0]);
      }

      public void StopInteractive()
      {
        OnStop();
      }

      protected override void OnStart(String[] a_args)
      {
        m_started();
      }

      protected override void OnStop()
      {
        // Stopping is always reported before stopped, both before OnStop returns.
        m_stopping();
        m_stopped();
      }
    }
  }
}
