/*
 * Starts the host process: it strips optional debug-wait flags, prints version information and
 * hands the remaining arguments to UhRunner. The --waitAtStart flag blocks until ENTER, and
 * --waitAtStart20 sleeps twenty seconds; each first prints the process name and ID to stderr. Both
 * flags are removed so later parsing never sees them. With --version only the file version is
 * printed, and the process exits with code 0 before the working directory is changed or the runner
 * is created.
 */
namespace RentaRel.GenericServiceHost
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Threading;

  using RentaRel.Framework.Environment.Configuration;

  internal class Program
  {
    private static void Main(String[] a_args)
    {
      if (a_args.Contains("--waitAtStart"))
      {
        a_args = a_args.Where(arg => arg != "--waitAtStart").ToArray();
        Process process = Process.GetCurrentProcess();
        Console.Error.WriteLine(process.ProcessName + " ID=" + process.Id + ", hit ENTER to start...");
        Console.ReadLine();
      }

      if (a_args.Contains("--waitAtStart20"))
      {
        a_args = a_args.Where(arg => arg != "--waitAtStart20").ToArray();
        Process process = Process.GetCurrentProcess();
        Console.Error.WriteLine(process.ProcessName + " ID=" + process.Id + ", waiting 20sec to start...");
        Thread.Sleep(20000);
      }

      var onlyVersion = a_args.Contains("--version");
      DisplayAppInfo(onlyVersion);

      if (onlyVersion)
      {
        Environment.Exit(0);
      }

      Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

      new UhRunner(RentaRel.Framework.Environment.Diagnostics.Diagnoser.Default, EnvNode.Default).Run(a_args);
    }

    public static void DisplayAppInfo(bool a_onlyFileVersion)
    {
      AssemblyFileVersionAttribute versionAttribute = GetAttribute<AssemblyFileVersionAttribute>(Assembly.GetExecutingAssembly(), false);
      // Falls back to "?" when the executing assembly has no file version attribute.
      String fileVersion = versionAttribute == null ? "?" : versionAttribute.Version;

      if (a_onlyFileVersion)
      {
        Console.WriteLine(fileVersion);
        return;
      }

      Console.WriteLine(GetAppVersionInfo());
      Console.WriteLine("Copyright (c) 2005-2018 RentaRel SA. Wszelkie prawa zastrzeżone.");
      Console.WriteLine();
    }

    /// <summary>
    /// Returns the first matching attribute, or null when the provider has none of type T.
    /// </summary>
    private static T GetAttribute<T>(ICustomAttributeProvider a_attributeProvider, bool a_inherit) where T : Attribute
    {
      return a_attributeProvider.GetCustomAttributes(typeof(T), a_inherit).FirstOrDefault() as T;
    }

    public static String GetAppVersionInfo()
    {
      Assembly exeAssembly = Assembly.GetExecutingAssembly();
      AssemblyFileVersionAttribute versionAttribute = GetAttribute<AssemblyFileVersionAttribute>(exeAssembly, false);
      String fileVersion = versionAttribute == null ? "?" : versionAttribute.Version;
      // Combines the assembly version with the file version; 8-byte pointers report x64, any other
      // size x86.
      return $"GenericServiceHost [Wersja: {exeAssembly.GetName().Version} plik: {fileVersion} (x{(IntPtr.Size == 8 ? "64" : "86")})]";
    }
  }
}
