/*
 * Drives one run of the host: it prepares configuration, time source and logging, parses the
 * arguments, validates settings and then either runs a custom command or starts the service host.
 * Run follows a fixed sequence: the logger is only fetched after InitializeLogging, and the
 * configurator's node is started only for ordinary runs. For service control and custom commands,
 * only the service-name settings are validated; otherwise the base application settings are
 * checked as well. Each fatal path writes to the console and, except the custom-command exits,
 * waits for ENTER before exiting.
 */
namespace RentaRel.GenericServiceHost
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Text.RegularExpressions;

  using Common.Logging;

  using RentaRel.archITekt.Core.License.Architekt;
  using RentaRel.Framework.Environment.Configuration;
  using RentaRel.Framework.Environment.Diagnostics;
  using RentaRel.Framework.Environment.Diagnostics.Impl;
  using RentaRel.GenericServiceHost.Commands;
  using RentaRel.GenericServiceHost.Configuration;
  using RentaRel.GenericServiceHost.Logging;

  public class UhRunner
  {
    private readonly Diagnoser m_diagnoser;
    private readonly EnvNode m_envNode;
    /// <summary>
    /// Assigned in Run after logging is set up, so ExceptionHandler and WriteResults must not run
    /// before that point.
    /// </summary>
    private ILog m_logger;
    private readonly HostConfigurator m_configurator;

    public UhRunner(Diagnoser a_diagnoser, EnvNode a_envNode)
    {
      m_diagnoser = a_diagnoser;
      m_envNode = a_envNode;
      m_configurator = new HostConfigurator(m_envNode);
    }

    public void Run(String[] a_args)
    {
      //initialize logging of ConfigReplacer
      m_configurator.InitializeLoggerRefresh();

      m_configurator.ReplaceConfiguration();

      //setup DateTimeApp to use RentaRel.Framework time source
      DateTimeApp.Setup(new VSofFrameworkTimeSource());

      // wyzwalanie inicjalizacji konfiguracji
      CustomConfiguration customConfiguration = CustomConfiguration.Create();

      InitializeLogging();

      // Fetched after the adapter is replaced, so this logger comes from the RentaRel adapter.
      m_logger = LogManager.GetLogger(typeof(Program));

      Process process = Process.GetCurrentProcess();
      // The leading blank lines visually separate each new start in a shared log.
      m_logger.Info(String.Format("\r\n\r\n\r\n\r\n\r\nStarting main process PID={0}, {1} {2}", process.Id, process.ProcessName, String.Join(" ", a_args)));

      var host = new Host(customConfiguration);
      String[] customCommands = host.GetCustomCommands();
      var handler = new CommandLineArgumentsHandler(a_args, customCommands);

      // True for start, stop, service install/uninstall and custom commands; these skip starting
      // the node and the base settings checks.
      Boolean onlyServiceProperties = handler.ServiceControlCommand() || handler.CustomCommand();

      //no service control operation - setup application other way it cannot be run.
      if (!onlyServiceProperties)
      {
        m_configurator.StartLogFromNode();

        try
        {
          // A failure here is logged, waits for ENTER and ends the process with exit code -1.
          m_configurator.StartNewNode();
        }
        catch (Exception ex)
        {
          m_logger.Error("Error starting node " + ex.Message);
          Console.Error.WriteLine("Hit ENTER to quit...");
          Console.ReadLine();
          Environment.Exit(-1);
        }
      }

      // Only errors stop the run here; after ENTER, Run returns and Main ends without starting the
      // host.
      if (!ConfigurationIsValid(onlyServiceProperties))
      {
        Console.Error.WriteLine("Hit ENTER to quit...");
        Console.ReadLine();
        return;
      }

      m_logger.Info(Program.GetAppVersionInfo());

      ConsoleArguments arguments = handler.ConsoleArguments;
      try
      {
        // A custom command never reaches the license check or host start: it exits with 0 on
        // success, with 1 on failure or on CustomCommandException.
        if (arguments.IsCustomCommand)
        {
          Environment.Exit(host.HandleCustomCommand(arguments) ? 0 : 1);
        }
      }
      catch (CustomCommandException ex)
      {
        Console.Error.WriteLine("ERROR: " + ex.Message);
        Environment.Exit(1);
      }

      // Reached only for ordinary runs and service control commands.
      var license = new ArchitektLicense(ArchitektComponents.UH);
      license.EnsureCanStart();

      try
      {
        // The three callbacks mirror host lifecycle events onto the node status: started, stopped
        // and stopping.
        host.Start(
          arguments,
          () => { m_configurator.ChangeNodeStatusToStarted(); },
          () => { m_configurator.ChangeNodeStatusToStopped(); },
          () => { m_configurator.ChangeNodeStatusToStopping(); });
      }
      catch (Exception ex)
      {
        //ensure that main node is in error state
        CommonNodeEnvSetup.SetStatusError(m_envNode);

        // Each unwrapped inner exception is printed to stdout separately, followed by a blank
        // line.
        foreach (Exception exception in Host.UnwrapAggregateException(ex))
        {
          Console.WriteLine(exception);
          Console.WriteLine();
        }

        Console.Error.WriteLine("Service stopped due to error.");

        Console.Error.WriteLine("Hit ENTER to quit...");
        Console.ReadLine();
        Environment.Exit(1);
      }
    }

    private void InitializeLogging()
    {
      LogManager.Adapter = new RentaRelLogLoggerFactoryAdapter(
        new Dictionary<String, Framework.Log.LogLevel>());
    }

    private void ExceptionHandler(Exception exc)
    {
      m_logger.Error("Error during diagnosing", exc);
    }

    private Boolean ConfigurationIsValid(Boolean onlyServiceProperties)
    {
      // Every non-Ok result is printed and logged, but only an Error status makes the check fail,
      // so warnings alone let the run continue.
      List<DiagnosticResult> errors = MainAppSettingsCheck(onlyServiceProperties).Where(x => x.Status != DiagnosticStatus.Ok).ToList();
      if (errors.Count > 0)
      {
        WriteResults(errors);
      }

      //in case of warning, it should be warning instead of error
      return errors.All(x => x.Status != DiagnosticStatus.Error);
    }

    private IEnumerable<DiagnosticResult> MainAppSettingsCheck(bool onlyServiceProperties)
    {
      // Unanchored, so any value containing at least one letter, digit or underscore passes; "My
      // Service" matches.
      var noWhiteChars = new Regex(@"\w+", RegexOptions.IgnoreCase);

      var serviceSettingsCheck = new CompositeDiagnosable(
        new AppSettingsCheck("serviceName", true, noWhiteChars),
        new AppSettingsCheck("displayName", true, noWhiteChars),
        new AppSettingsCheck("description", true, noWhiteChars),
        new AppSettingsCheck(
          "activeProfile",
          false,
          new Regex(@"^RentaRel\.GenericServiceHost\.(Production|Development|Integration)$", RegexOptions.IgnoreCase)));

      // The service-name settings are registered on every run, whatever the command.
      m_diagnoser.AddFactory(lvl => serviceSettingsCheck);

      // The diagnostic path must be a drive letter followed by backslash segments of letters,
      // underscores or hyphens: "C:\Diag_Results" passes, "C:\Diag 1" fails, and a bare "C:"
      // passes.
      var baseAppSettingsCheck = new CompositeDiagnosable(
        new AppSettingsCheck("appDiagnosticEnabled", true, new Regex(@"^(true|false)$", RegexOptions.IgnoreCase)),
        new AppSettingsCheck(
          "appDiagnosticResultDictionaryPath",
          true,
          new Regex(@"^[a-zA-Z]:(\\[a-zA-Z_-]+)*$", RegexOptions.IgnoreCase)),
        new AppSettingsCheck("applicationName", true, noWhiteChars),
        new AppSettingsCheck("eventLogAppenderEnabled", true, new Regex(@"^true$|^false$", RegexOptions.IgnoreCase)),
        new AppSettingsCheck("requestedAdditionatTimeForStart", true, new Regex(@"^\d+$", RegexOptions.IgnoreCase)),
        new AppSettingsCheck("requestedAdditionatTimeForStop", true, new Regex(@"^\d+$", RegexOptions.IgnoreCase)),
        new AppSettingsCheck("externalIdEnabled", true, new Regex(@"^(true|false)$", RegexOptions.IgnoreCase)),
        new AppSettingsCheck("externalIdProviderTypeName", true, noWhiteChars));

      if (!onlyServiceProperties)
        m_diagnoser.AddFactory(lvl => baseAppSettingsCheck);

      return m_diagnoser.Run(ExceptionHandler, 10);
    }

    /// <summary>
    /// The text goes to the console and is logged at error level even when it only contains
    /// warnings.
    /// </summary>
    private void WriteResults(List<DiagnosticResult> results)
    {
      String txt = FormatValidationResult(results);
      Console.WriteLine(txt);
      m_logger.Error(txt);
    }

    /// <summary>
    /// Results are appended in list order, so the output follows the order the diagnoser returned
    /// them.
    /// </summary>
    private static String FormatValidationResult(List<DiagnosticResult> results)
    {
      var fmt = new SimpleTextResultFormatter();
      results.ForEach(r => fmt.Append(r));
      return fmt.FormattedDiagnostic;
    }
  }
}
