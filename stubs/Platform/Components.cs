// Stand-in for the add-in platform's component model: annotations, component attributes, zones and
// the container's wrappers. The attributes only mark; the host here creates the components itself.
using System;

namespace JetBrains.Annotations
{
  public sealed class NotNullAttribute : Attribute { }
  public sealed class CanBeNullAttribute : Attribute { }
  public sealed class UsedImplicitlyAttribute : Attribute { }
  public sealed class PublicAPIAttribute : Attribute { }
}

namespace JetBrains.Application.Parts
{
  public enum Instantiation
  {
    DemandAnyThreadSafe,
    ContainerAsyncAnyThreadSafe,
    ContainerAsyncPrimaryThread
  }

  public static class InstantiationEx
  {
    public const Instantiation LegacyDefault = Instantiation.ContainerAsyncPrimaryThread;
  }
}

namespace JetBrains.Application
{
  public sealed class ShellComponentAttribute : Attribute
  {
    public ShellComponentAttribute(Parts.Instantiation instantiation = default) { }
  }
}

namespace JetBrains.ProjectModel
{
  public sealed class SolutionComponentAttribute : Attribute
  {
    public SolutionComponentAttribute(Application.Parts.Instantiation instantiation) { }
  }

  public interface IProjectModelZone { }
}

namespace JetBrains.Platform.VisualStudio.SinceVs10.TextControl
{
  public sealed class VsTextControlComponentAttribute : Attribute
  {
    public VsTextControlComponentAttribute(Application.Parts.Instantiation instantiation) { }
  }

  /// <summary>
  /// The Visual Studio side of a text control.
  /// </summary>
  public class VsTextControlDevTenEnvoy
  {
    public VsTextControlDevTenEnvoy(object vsTextView) => VsTextView = vsTextView;

    /// <summary>
    /// Visual Studio's text view object.
    /// </summary>
    public object VsTextView { get; }
  }
}

namespace JetBrains.Rd.Reflection
{
  public sealed class RdExtAttribute : Attribute { }
}

namespace JetBrains.Application.Components
{
  public readonly struct Optional<T>
  {
    public Optional(T value)
    {
      Value = value;
      HasValue = true;
    }

    public bool HasValue { get; }
    public T Value { get; }
  }

  public interface ILazy<out T> { }

  /// <summary>
  /// Marks a component that replaces <typeparamref name="T"/>.
  /// </summary>
  public interface IHideImplementation<T> { }
}

namespace JetBrains.Application.BuildScript.Application.Zones
{
  public sealed class ZoneMarkerAttribute : Attribute { }
  public interface IRequire<T> { }
}

namespace JetBrains.Platform.VisualStudio.SinceVs17.Zones { public interface ISinceVs17EnvZone { } }
namespace JetBrains.Platform.RdFramework { public interface IRdFrameworkZone { } }
namespace JetBrains.ReSharper.Resources.Shell { public interface PsiFeaturesImplZone { } }
namespace JetBrains.VsIntegration.Zones { public interface IVsTextControlsZone { } }
namespace JetBrains.ReSharper.Feature.Services { public interface ICodeEditingZone { } }
namespace JetBrains.ReSharper.Feature.Services.DebuggerVs { public interface IVsDebuggerZone { } }
namespace JetBrains.DocumentModel { public interface IDocumentModelZone { } }
namespace JetBrains.ReSharper.UnitTestFramework { public interface IUnitTestingZone { } }
namespace JetBrains.ReSharper.Psi.Razor { public interface ILanguageRazorZone { } }
