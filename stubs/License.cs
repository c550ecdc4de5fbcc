// Stand-in for the maker's licence service and clock, which no registry serves. The licence service
// always refuses: no key, setting, date or switch passes it.
namespace RentaRel.archITekt.Core.License.Architekt
{
  using System;

  public enum ArchitektComponents
  {
    UH
  }

  public class LicenseException : Exception
  {
    public LicenseException(String a_message)
      : base(a_message)
    {
    }
  }

  public class ArchitektLicense
  {
    private readonly ArchitektComponents m_component;

    public ArchitektLicense(ArchitektComponents a_component)
    {
      m_component = a_component;
    }

    public void EnsureCanStart()
    {
      throw new LicenseException($"No licence for component {m_component} at {DateTimeApp.Now}: the licence service refused.");
    }
  }

  public interface ITimeSource
  {
    DateTime Now { get; }
  }

  public class VSofFrameworkTimeSource : ITimeSource
  {
    public DateTime Now => DateTime.Now;
  }

  public static class DateTimeApp
  {
    private static ITimeSource s_timeSource = new VSofFrameworkTimeSource();

    public static DateTime Now => s_timeSource.Now;

    public static void Setup(ITimeSource a_timeSource)
    {
      s_timeSource = a_timeSource;
    }
  }
}
