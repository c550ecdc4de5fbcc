/*
 * Entry point of Tests.exe. It binds the current environment node, routes Common.Logging through
 * the framework log at Info for every name, starts the node log, and hands the parsed command line
 * and the node's status callbacks to Host. The working directory is moved to the program's folder
 * first, so a relative log path lands beside the executable.
 */
namespace RentaRel.GenericServiceHost.Tests
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  using Common.Logging;

  using RentaRel.Framework.Environment.Configuration;
  using RentaRel.GenericServiceHost.Configuration;
  using RentaRel.GenericServiceHost.Logging;

  /// <summary>
  /// The tests' own program: it joins the host as UhRunner does, past the licence check, which
  /// always refuses here.
  /// </summary>
  public static class BehindLicense
  {
    public static void Main(String[] a_args)
    {
      Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
      var configurator = new HostConfigurator(EnvNode.Default);
      LogManager.Adapter = new RentaRelLogLoggerFactoryAdapter(new Dictionary<String, Framework.Log.LogLevel>());
      configurator.StartLogFromNode();
      var host = new Host(CustomConfiguration.Create());
      var handler = new CommandLineArgumentsHandler(a_args, host.GetCustomCommands());
      host.Start(
        handler.ConsoleArguments,
        configurator.ChangeNodeStatusToStarted,
        configurator.ChangeNodeStatusToStopped,
        configurator.ChangeNodeStatusToStopping);
    }
  }
}
