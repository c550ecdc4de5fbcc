namespace RentaRel.GenericServiceHost.Utils
{
  using System;
  using System.Diagnostics;
  using System.Linq;
  using System.Reflection;
  using System.Security.Principal;
  using System.Text.RegularExpressions;

  public static class WindowsUserAccessControl
  {
    public static Boolean IsAdministrator
    {
      get
      {
        // A null identity counts as not an administrator.
        WindowsIdentity identity = WindowsIdentity.GetCurrent();
        return identity != null && new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
      }
    }

    public static Boolean RerunAsAdministrator()
    {
      // Relaunches only when the OS major version is exactly 6; for any other version it returns
      // false without relaunching.
      if (Environment.OSVersion.Version.Major == 6)
      {
        // Each original argument is quoted, so the new process gets the same arguments.
        var arguments = String.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(QuoteArgument));
        // The "runas" verb needs UseShellExecute to request elevation; this call blocks until the
        // elevated copy exits.
        Process elevated = Process.Start(
          new ProcessStartInfo(Assembly.GetEntryAssembly().Location, arguments) { Verb = "runas", UseShellExecute = true, CreateNoWindow = true });
        elevated.WaitForExit();
        return true;
      }

      return false;
    }

    public static String QuoteArgument(String a_argument)
    {
      // Backslashes before a quote or the closing quote are doubled, as the Windows command line
      // reads them.
      return "\"" + Regex.Replace(a_argument, @"(\\+)(?=""|\z)", "$1$1").Replace("\"", "\\\"") + "\"";
    }
  }
}
