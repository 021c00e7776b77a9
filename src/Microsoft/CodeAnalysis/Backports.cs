/*
 * Defines the attribute types that the C# compiler references in emitted metadata for
 * embedded-type marking, nullable annotations and ref safety rules. They are placed in the
 * compiler's own namespaces so that it can find them.
 */
#nullable enable
using System;

#region StrongNameSign
namespace Microsoft.CodeAnalysis
{
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  internal sealed class EmbeddedAttribute : Attribute
  {
  }
}
#endregion
#region Nullable
// ReSharper disable All

namespace System.Runtime.CompilerServices
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
  sealed class NullableContextAttribute : Attribute
  {
    /// <summary>
    /// Default nullability for members in this context, in the compiler's encoding: 0 oblivious, 1
    /// not annotated, 2 annotated.
    /// </summary>
    public readonly byte Flag;
    public NullableContextAttribute(byte p) { Flag = p; }
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
  sealed class NullableAttribute : Attribute
  {
    /// <summary>
    /// One flag for each type position in the declared type, in order; the single-byte constructor
    /// applies one flag to the whole type.
    /// </summary>
    public readonly byte[] NullableFlags;
    public NullableAttribute(byte p) { NullableFlags = new[] { p }; }
    public NullableAttribute(byte[] p) { NullableFlags = p; }
  }
}
#endregion
#region RefSafetyRules
namespace System.Runtime.CompilerServices
{
  [CompilerGenerated]
  [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
  sealed class RefSafetyRulesAttribute : Attribute
  {
    /// <summary>
    /// Version of the ref safety rules the module was compiled under.
    /// </summary>
    public readonly int Version;

    public RefSafetyRulesAttribute(int version) { this.Version = version; }
  }
}
#endregion
