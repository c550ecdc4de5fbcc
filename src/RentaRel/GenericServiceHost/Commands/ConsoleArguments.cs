/*
 * Holds one command line after parsing: the raw arguments, the command and subcommand, and the
 * arguments a custom command receives.
 */
namespace RentaRel.GenericServiceHost.Commands
{
  using System;

  /// <summary>
  /// The command line split by CommandLineArgumentsHandler.
  /// </summary>
  public class ConsoleArguments
  {
    public String[] Args { get; set; }

    public String Command { get; set; }

    public String SubCommand { get; set; }

    public Int32 ArgumentCount { get; set; }

    public String[] CommandArgs { get; set; }

    public Boolean IsCustomCommand { get; set; }
  }
}
