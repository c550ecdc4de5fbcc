/*
 * Ties an environment node to the host process. It copies the node's settings into the
 * executable's appSettings file, starts the node's log, and sets the node's status through start,
 * stopping and stop callbacks that the host invokes. ReplaceConfiguration saves the config file
 * and refreshes the cached section, so only reads made after it see the node's values. Each status
 * change is logged through Common.Logging.
 */
namespace RentaRel.GenericServiceHost.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;

  using Common.Logging;
  using Common.Logging.Simple;

  using RentaRel.Framework.Environment.Configuration;

  /// <summary>
  /// Applies the environment node to this process: its settings replace the appSettings, and its
  /// status follows the host.
  /// </summary>
  public class HostConfigurator
  {
    private readonly EnvNode m_envNode;

    public HostConfigurator(EnvNode a_envNode)
    {
      m_envNode = a_envNode;
    }

    /// <summary>
    /// Resolved on each access, so logging goes through whatever adapter LogManager holds at that
    /// moment.
    /// </summary>
    private static ILog Logger => LogManager.GetLogger(typeof(HostConfigurator));

    public void InitializeLoggerRefresh()
    {
      LogManager.Adapter = new ConsoleOutLoggerFactoryAdapter();
    }

    public void ReplaceConfiguration()
    {
      // With no node settings the config file is neither touched nor saved.
      if (m_envNode.Settings.Count == 0)
      {
        return;
      }

      System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      KeyValueConfigurationCollection appSettings = config.AppSettings.Settings;
      foreach (KeyValuePair<String, String> setting in m_envNode.Settings)
      {
        // Remove then Add, so the node's value replaces any entry already under that key.
        appSettings.Remove(setting.Key);
        appSettings.Add(setting.Key, setting.Value);
        Logger.Info("Replaced appSettings key " + setting.Key);
      }

      // Modified mode writes only changed entries; RefreshSection drops the cached appSettings so
      // later ConfigurationManager.AppSettings reads return the new values.
      config.Save(ConfigurationSaveMode.Modified);
      ConfigurationManager.RefreshSection("appSettings");
    }

    public void StartLogFromNode()
    {
      m_envNode.StartLog();
    }

    public void StartNewNode()
    {
      m_envNode.Start();
    }

    public void ChangeNodeStatusToStarted()
    {
      ChangeNodeStatus(EnvNodeStatus.Started);
    }

    public void ChangeNodeStatusToStopped()
    {
      ChangeNodeStatus(EnvNodeStatus.Stopped);
    }

    public void ChangeNodeStatusToStopping()
    {
      ChangeNodeStatus(EnvNodeStatus.Stopping);
    }

    private void ChangeNodeStatus(EnvNodeStatus a_status)
    {
      m_envNode.Status = a_status;
      Logger.Info("Node " + m_envNode.Name + " status: " + a_status);
    }
  }
}
