// Stand-in for the add-in platform's Visual Studio integration layer and shell services: written
// from the callers in src/. Types that only pass through a constructor are empty.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;

namespace JetBrains.Platform.VisualStudio.SinceVs14.Shell
{
  /// <summary>
  /// Visual Studio's settings by name.
  /// </summary>
  public class VsSettingsManagerSinceVs14
  {
    private readonly Dictionary<string, object> myValues = new(StringComparer.OrdinalIgnoreCase);

    public Signal<string> VsSettingChanged { get; } = new();

    public T GetValueOrDefault<T>(string name, T defaultValue)
    {
      lock (myValues)
        return myValues.TryGetValue(name, out var value) ? (T) Convert.ChangeType(value, typeof(T)) : defaultValue;
    }

    /// <summary>
    /// Changes a setting, as Visual Studio does, and tells the listeners its name.
    /// </summary>
    public void SetValue(string name, object value)
    {
      lock (myValues) myValues[name] = value;
      VsSettingChanged.Fire(name);
    }
  }
}

namespace JetBrains.Util.DevEnv
{
  public interface IVsEnvironmentInformation
  {
    Version VsVersion4 { get; }
    IEnumerable<string> InstalledProductNames { get; }
  }

  public class InstalledProduct
  {
    private InstalledProduct(string name) => Name = name;

    public string Name { get; }

    public static IEnumerable<InstalledProduct> GetInstalledProducts(IVsEnvironmentInformation vsEnvInfo) =>
      vsEnvInfo.InstalledProductNames.Select(name => new InstalledProduct(name));
  }
}

namespace JetBrains.VsIntegration.Shell.Actions.Revised
{
  public interface IVsOleCommandTargetExecuter
  {
    void ExecuteCommand(CommandID command);
  }
}

namespace JetBrains.VsIntegration.Interop
{
  public class VsReflectionAssemblyTypesCache
  {
    /// <summary>
    /// Finds a loaded assembly by simple name, then the type by full name; null when either is missing.
    /// </summary>
    public Type TryGetType(string assemblyName, string typeName) =>
      AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(assembly => assembly.GetName().Name == assemblyName)?.GetType(typeName);
  }
}

namespace JetBrains.VsIntegration.Interop.Declarations
{
  public static class VsConstants
  {
    public static readonly Guid RazorLanguageServiceGuidSinceVs17 = new("4513FA64-5B72-4B58-9D4C-1D3C81996C2C");
  }
}

namespace JetBrains.TextControl.Transport
{
  public class TransportTextControl
  {
    /// <summary>
    /// Fired when the platform asks to hide Visual Studio's gray text.
    /// </summary>
    public Signal<EventArgs> HideVsGrayTextRequested { get; } = new();
  }
}

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    TaskHost Tasks { get; }
  }

  public interface IShellLocks { }

  public class ShellThreading : IThreading
  {
    public TaskHost Tasks { get; } = new();
  }
}

namespace JetBrains.Application.Threading.Tasks
{
  public class TaskHost
  {
    /// <summary>
    /// Continues on the thread pool; cancelled when the lifetime has ended by then.
    /// </summary>
    public Task YieldTo(Lifetime lifetime) =>
      Task.Run(() =>
      {
        if (!lifetime.IsAlive) throw new OperationCanceledException();
      });
  }
}

namespace JetBrains.Application.Environment.RunsProducts { public class ProductConfigurations { } }
namespace JetBrains.Rd.Base { public class RdShell { } }
namespace JetBrains.Application.Settings { public interface ISettingsStore { } }
namespace JetBrains.TextControl.DocumentMarkup { public interface IDocumentMarkupManager { } }
namespace JetBrains.Platform.VisualStudio.SinceVs10.DocumentModel { public class VsDocumentInSyncMoments { } }
namespace JetBrains.ReSharper.Psi { public interface ILanguageManager { } }
