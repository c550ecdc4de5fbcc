/*
 * Bridges Common.Logging to the RentaRel.Framework log writer. Each logger name takes its level
 * from the supplied dictionary, or Info when the name is absent, and the caching base class keeps
 * one logger per name. Lines are built by Common.Logging's simple-logger formatting, with level,
 * time stamp, name and exception, and handed to LogWriter.WriteLine.
 */
namespace RentaRel.GenericServiceHost.Logging
{
  using System;
  using System.Collections.Generic;
  using System.Text;

  using Common.Logging;
  using Common.Logging.Factory;
  using Common.Logging.Simple;

  using RentaRel.Framework.Log;

  /// <summary>
  /// Common.Logging adapter whose loggers write through the RentaRel.Framework log, at the level the
  /// dictionary gives for the logger name, Info for any other name.
  /// </summary>
  public class RentaRelLogLoggerFactoryAdapter : AbstractCachingLoggerFactoryAdapter
  {
    private readonly Dictionary<String, Framework.Log.LogLevel> m_levels;

    public RentaRelLogLoggerFactoryAdapter(Dictionary<String, Framework.Log.LogLevel> a_levels)
    {
      m_levels = a_levels;
    }

    protected override ILog CreateLogger(String a_name)
    {
      Framework.Log.LogLevel level;
      if (!m_levels.TryGetValue(a_name, out level))
      {
        level = Framework.Log.LogLevel.Info;
      }

      // Converted by member name, so Warn maps to Warn; a framework level with no member of the
      // same name in Common.Logging's LogLevel would make Enum.Parse throw.
      var commonLevel = (Common.Logging.LogLevel)Enum.Parse(typeof(Common.Logging.LogLevel), level.ToString());
      return new RentaRelLogLogger(a_name, commonLevel);
    }

    private class RentaRelLogLogger : AbstractSimpleLogger
    {
      public RentaRelLogLogger(String a_name, Common.Logging.LogLevel a_level)
        : base(a_name, a_level, true, true, true, "yyyy-MM-dd HH:mm:ss.fff")
      {
      }

      protected override void WriteInternal(Common.Logging.LogLevel a_level, Object a_message, Exception a_exception)
      {
        var line = new StringBuilder();
        FormatOutput(line, a_level, a_message, a_exception);
        LogWriter.WriteLine(line.ToString());
      }
    }
  }
}
