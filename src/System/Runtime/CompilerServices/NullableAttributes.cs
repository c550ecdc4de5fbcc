/*
 * Defines internal copies of the nullable-annotation and ref-safety attribute types in the
 * System.Runtime.CompilerServices namespace. Each class only stores its constructor arguments in
 * public readonly fields and holds no logic. The StyleCop rules about one type and one namespace
 * per file are turned off for this block and turned back on after it.
 */
#pragma warning disable SA1403 // File may only contain a single namespace
#pragma warning disable SA1649 // File name must match first type name
#pragma warning disable SA1402 // File may only contain a single class

namespace System.Runtime.CompilerServices
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  ///   Attribute to flag references to symbols that may require backward compatibility for pre-C#8 sources.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
  [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Required by design.")]
  [SuppressMessage("ReSharper", "CheckNamespace", Justification = "Scoped namespace.")]
  internal sealed partial class NullableAttribute : Attribute
  {
    /// <summary>
    /// Holds one flag per annotated position. The single-byte constructor wraps its flag in a
    /// one-element array, while the array constructor stores the caller's array reference itself.
    /// </summary>
    public readonly Byte[] NullableFlags;

    public NullableAttribute(Byte flag)
    {
      NullableFlags = new[] { flag };
    }

    public NullableAttribute(Byte[] flags)
    {
      NullableFlags = flags;
    }
  }

  /// <summary>
  ///   Attribute to flag backward compatibility for a method or type, and affects all underlying symbols for sources
  ///   compiled pre-C#8 language
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
  [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Required by design.")]
  [SuppressMessage("ReSharper", "CheckNamespace", Justification = "Scoped namespace.")]
  internal sealed partial class NullableContextAttribute : Attribute
  {
    /// <summary>
    /// Set once by the constructor and readable by anything that inspects the attribute.
    /// </summary>
    public readonly Byte Flag;

    public NullableContextAttribute(Byte flag)
    {
      Flag = flag;
    }
  }

  [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
  [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Required by design.")]
  [SuppressMessage("ReSharper", "CheckNamespace", Justification = "Scoped namespace.")]
  internal sealed partial class RefSafetyRulesAttribute : Attribute
  {
    /// <summary>
    /// Stores the integer passed to the constructor unchanged and unvalidated, so any value,
    /// including zero or a negative number, is kept as given.
    /// </summary>
    public readonly Int32 Version;

    public RefSafetyRulesAttribute(Int32 version)
    {
      Version = version;
    }
  }
}
#pragma warning restore SA1402 // File may only contain a single class
#pragma warning restore SA1649 // File name must match first type name
#pragma warning restore SA1403 // File may only contain a single namespace
