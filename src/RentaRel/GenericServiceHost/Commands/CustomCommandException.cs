namespace RentaRel.GenericServiceHost.Commands
{
  using System;

  /// <summary>
  /// A configured custom command could not be run.
  /// </summary>
  public class CustomCommandException : Exception
  {
    public CustomCommandException(String a_message, Exception a_innerException)
      : base(a_message, a_innerException)
    {
    }
  }
}
