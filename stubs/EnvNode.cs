// Stand-in for the maker's RentaRel.Framework environment node, which no registry serves: the node of this
// process, its status, and its settings read from environment variables ENVNODE_<key>.
namespace RentaRel.Framework.Environment.Configuration
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;

  using RentaRel.Framework.Log;

  public enum EnvNodeStatus
  {
    Starting,
    Started,
    Stopping,
    Stopped,
    Error
  }

  public class EnvNode
  {
    private const String c_settingPrefix = "ENVNODE_";

    public static EnvNode Default { get; } = new EnvNode(Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));

    public EnvNode(String a_name)
    {
      Name = a_name;
      foreach (DictionaryEntry variable in System.Environment.GetEnvironmentVariables())
      {
        String key = (String)variable.Key;
        if (key.StartsWith(c_settingPrefix, StringComparison.Ordinal))
        {
          Settings[key.Substring(c_settingPrefix.Length)] = (String)variable.Value;
        }
      }
    }

    public String Name { get; }

    public EnvNodeStatus Status { get; set; }

    public Dictionary<String, String> Settings { get; } = new Dictionary<String, String>();

    public void Start()
    {
      Status = EnvNodeStatus.Starting;
    }

    public void StartLog()
    {
      LogWriter.Start(Name + ".log");
    }
  }

  public static class CommonNodeEnvSetup
  {
    public static void SetStatusError(EnvNode a_node)
    {
      a_node.Status = EnvNodeStatus.Error;
    }
  }
}
