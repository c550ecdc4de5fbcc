/*
 * Splits the raw command-line arguments into a command, an optional subcommand and the remaining
 * arguments, and then classifies the command. The constructor does all parsing once into a
 * ConsoleArguments object, treating null arrays as empty, and the query methods only read that
 * object afterwards. A command counts as custom when it appears in the supplied list. It counts as
 * service control when it is start, stop, or service followed by exactly one install or uninstall
 * argument.
 */
namespace RentaRel.GenericServiceHost
{
  using System;
  using System.Linq;

  using RentaRel.GenericServiceHost.Commands;

  public class CommandLineArgumentsHandler
  {
    public ConsoleArguments ConsoleArguments { get; }

    public CommandLineArgumentsHandler(String[] a_commandLineArguments, String[] a_customCommands)
    {
      var customCommands = a_customCommands ?? new String[0];
      ConsoleArguments = new ConsoleArguments { Args = a_commandLineArguments ?? new String[0] };

      if (ConsoleArguments.Args.Length == 0)
      {
        ConsoleArguments.CommandArgs = new String[0];
        return;
      }

      ConsoleArguments.Command = ConsoleArguments.Args[0];
      if (ConsoleArguments.Args.Length > 1)
      {
        ConsoleArguments.SubCommand = ConsoleArguments.Args[1];
      }
      // Counts every argument after the command, so "service install" gives 1 and "service install
      // x" gives 2, which fails the install check.
      ConsoleArguments.ArgumentCount = ConsoleArguments.Args.Length - 1;
      ConsoleArguments.CommandArgs = ConsoleArguments.Args.Skip(1).ToArray();

      ConsoleArguments.IsCustomCommand = customCommands.Contains(ConsoleArguments.Command);
    }

    public Boolean CustomCommand()
    {
      return ConsoleArguments.IsCustomCommand;
    }

    public bool ServiceControlCommand()
    {
      return InstallOrUninstall() || StartOrStop();
    }

    private bool StartOrStop()
    {
      String cmd = ConsoleArguments.Command;
      return cmd == "start" || cmd == "stop";
    }

    private bool InstallOrUninstall()
    {
      var installCommands = new[] { "install", "uninstall" };
      return ConsoleArguments.Command == "service" &&
             ConsoleArguments.ArgumentCount == 1 &&
             installCommands.Contains(ConsoleArguments.SubCommand);
    }
  }
}
