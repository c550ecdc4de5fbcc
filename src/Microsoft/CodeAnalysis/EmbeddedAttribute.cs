/*
 * Declares an internal, sealed attribute class that carries no data or behavior.
 */
namespace Microsoft.CodeAnalysis
{
  using System;

  internal sealed class EmbeddedAttribute : Attribute
  {
  }
}
