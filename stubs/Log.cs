// Stand-in for the maker's RentaRel.Framework log, which no registry serves: lines go to the file that
// Start names, and to standard error until a file is started.
namespace RentaRel.Framework.Log
{
  using System;
  using System.IO;

  public enum LogLevel
  {
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal
  }

  public static class LogWriter
  {
    private static readonly Object s_lock = new Object();
    private static String s_path;

    public static void Start(String a_path)
    {
      s_path = Path.GetFullPath(a_path);
    }

    public static void WriteLine(String a_line)
    {
      lock (s_lock)
      {
        if (s_path == null)
        {
          Console.Error.WriteLine(a_line);
        }
        else
        {
          File.AppendAllText(s_path, a_line + System.Environment.NewLine);
        }
      }
    }
  }
}
