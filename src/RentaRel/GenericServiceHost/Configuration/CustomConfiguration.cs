namespace RentaRel.GenericServiceHost.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Linq;

  /// <summary>
  /// The service properties and the custom commands from appSettings. A custom command is a key
  /// "customCommand:NAME" whose value is a command line: the program, then its fixed arguments.
  /// </summary>
  public class CustomConfiguration
  {
    private const String c_customCommandPrefix = "customCommand:";

    public String ServiceName { get; private set; }

    public String DisplayName { get; private set; }

    public String Description { get; private set; }

    public Dictionary<String, String> CustomCommands { get; private set; }

    public static CustomConfiguration Create()
    {
      var appSettings = ConfigurationManager.AppSettings;
      return new CustomConfiguration
      {
        ServiceName = appSettings["serviceName"],
        DisplayName = appSettings["displayName"],
        Description = appSettings["description"],
        CustomCommands = appSettings.AllKeys
          .Where(key => key.StartsWith(c_customCommandPrefix, StringComparison.Ordinal))
          .ToDictionary(key => key.Substring(c_customCommandPrefix.Length), key => appSettings[key])
      };
    }
  }
}
