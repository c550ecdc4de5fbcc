/*
 * Gives each test a private temporary copy of the build output and runs one of its programs under
 * mono with all three standard streams redirected. The child sees the stubs folder first on PATH,
 * SC_HOME pointing at an "sc" folder inside the copy, and one ENVNODE_ variable per "key=value"
 * setting. As a result, tests never share config edits or installed services.
 */
namespace RentaRel.GenericServiceHost.Tests
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;

  /// <summary>
  /// Runs a copy of the built programs under mono, with stubs/ on PATH and a service folder of its own.
  /// </summary>
  internal class App
  {
    public App()
    {
      Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(Folder);
      foreach (String file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => !f.EndsWith(".pdb")))
      {
        File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
      }
    }

    public String Folder { get; }

    public String ServiceFolder => Path.Combine(Folder, "sc", "GenericServiceHost");

    public String Config => Path.Combine(Folder, "GenericServiceHost.exe.config");

    public (Int32 ExitCode, String Output, String Error) Run(String a_exe, String a_args, params String[] a_environment)
    {
      var info = new ProcessStartInfo("mono", a_exe + " " + a_args)
      {
        WorkingDirectory = Folder,
        UseShellExecute = false,
        RedirectStandardInput = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      String stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
      info.EnvironmentVariables["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
      info.EnvironmentVariables["SC_HOME"] = Path.Combine(Folder, "sc");
      foreach (String setting in a_environment)
      {
        // Split at the first "=" only, so "customCommand:fail=false" gives key
        // "customCommand:fail" and value "false".
        String[] pair = setting.Split(new[] { '=' }, 2);
        info.EnvironmentVariables["ENVNODE_" + pair[0]] = pair[1];
      }

      using (Process process = Process.Start(info))
      {
        // One empty line answers a single ENTER prompt; closing the stream then gives end of input
        // to any later read.
        process.StandardInput.WriteLine();
        process.StandardInput.Close();
        // Standard error is read asynchronously while standard output is read to the end, so a
        // child filling one pipe cannot block on the other.
        var error = process.StandardError.ReadToEndAsync();
        String output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
      }
    }
  }
}
