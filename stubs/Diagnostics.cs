// Stand-in for the maker's RentaRel.Framework diagnostics, which no registry serves: factories of
// diagnosable checks, their results, the appSettings check and a plain text formatter.
namespace RentaRel.Framework.Environment.Diagnostics
{
  using System;
  using System.Collections.Generic;

  public enum DiagnosticStatus
  {
    Ok,
    Warning,
    Error
  }

  public interface IDiagnosable
  {
    IEnumerable<DiagnosticResult> Diagnose();
  }

  public class DiagnosticResult
  {
    public DiagnosticResult(DiagnosticStatus a_status, String a_key, String a_message)
    {
      Status = a_status;
      Key = a_key;
      Message = a_message;
    }

    public DiagnosticStatus Status { get; }

    public String Key { get; }

    public String Message { get; }
  }

  public class Diagnoser
  {
    private readonly List<Func<Int32, IDiagnosable>> m_factories = new List<Func<Int32, IDiagnosable>>();

    public static Diagnoser Default { get; } = new Diagnoser();

    public void AddFactory(Func<Int32, IDiagnosable> a_factory)
    {
      m_factories.Add(a_factory);
    }

    public IEnumerable<DiagnosticResult> Run(Action<Exception> a_exceptionHandler, Int32 a_level)
    {
      var results = new List<DiagnosticResult>();
      foreach (Func<Int32, IDiagnosable> factory in m_factories)
      {
        try
        {
          results.AddRange(factory(a_level).Diagnose());
        }
        catch (Exception ex)
        {
          a_exceptionHandler(ex);
          results.Add(new DiagnosticResult(DiagnosticStatus.Error, "diagnostics", ex.Message));
        }
      }

      return results;
    }
  }
}

namespace RentaRel.Framework.Environment.Diagnostics.Impl
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;

  public class CompositeDiagnosable : IDiagnosable
  {
    private readonly IDiagnosable[] m_parts;

    public CompositeDiagnosable(params IDiagnosable[] a_parts)
    {
      m_parts = a_parts;
    }

    public IEnumerable<DiagnosticResult> Diagnose()
    {
      return m_parts.SelectMany(part => part.Diagnose()).ToList();
    }
  }

  public class AppSettingsCheck : IDiagnosable
  {
    private readonly String m_key;
    private readonly Boolean m_required;
    private readonly Regex m_pattern;

    public AppSettingsCheck(String a_key, Boolean a_required, Regex a_pattern)
    {
      m_key = a_key;
      m_required = a_required;
      m_pattern = a_pattern;
    }

    public IEnumerable<DiagnosticResult> Diagnose()
    {
      String value = ConfigurationManager.AppSettings[m_key];
      if (value == null)
      {
        return new[] { Result(m_required ? DiagnosticStatus.Error : DiagnosticStatus.Ok, "missing") };
      }

      if (!m_pattern.IsMatch(value))
      {
        return new[] { Result(m_required ? DiagnosticStatus.Error : DiagnosticStatus.Warning, $"value '{value}' does not match {m_pattern}") };
      }

      return new[] { Result(DiagnosticStatus.Ok, "ok") };
    }

    private DiagnosticResult Result(DiagnosticStatus a_status, String a_message)
    {
      return new DiagnosticResult(a_status, "appSettings:" + m_key, a_message);
    }
  }

  public class SimpleTextResultFormatter
  {
    private readonly StringBuilder m_text = new StringBuilder();

    public String FormattedDiagnostic => m_text.ToString();

    public void Append(DiagnosticResult a_result)
    {
      m_text.AppendLine($"{a_result.Status}: {a_result.Key}: {a_result.Message}");
    }
  }
}
