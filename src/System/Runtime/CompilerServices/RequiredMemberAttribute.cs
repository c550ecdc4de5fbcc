#if !NETCOREAPP3_0
#pragma warning disable SA1403 // File may only contain a single namespace
#pragma warning disable SA1649 // File name must match first type name
#pragma warning disable SA1402 // File may only contain a single class

namespace System.Runtime.CompilerServices
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  ///   A Run Time helper for storing required member attribute for all required initializers
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
  [SuppressMessage("ReSharper", "CheckNamespace", Justification = "Scoped namespace.")]
  internal sealed class RequiredMemberAttribute : Attribute
  {
    public Type RequiredContract { get; set; }
  }
}
#endif
