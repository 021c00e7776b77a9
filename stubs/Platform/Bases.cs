// Stand-in for the add-in platform's base components that src/ derives from: each does what its
// callers in src/ and their comments rely on, and no more.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Components;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl.Intellisense;
using JetBrains.ReSharper.Psi;
using JetBrains.Threading;
using JetBrains.TextControl.Transport;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.VsIntegration.Shell.Actions.Revised;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs12.FormatProperties.Html
{
  /// <summary>
  /// A language whose formatting settings are read through a Visual Studio language service, for
  /// the editor content types it lists.
  /// </summary>
  public abstract class VsPsiLanguageHtmlx
  {
    protected VsPsiLanguageHtmlx(ILanguageManager languageManager) { }

    public abstract Guid LanguageGuid { get; }
    public abstract IEnumerable<string> ContentTypes { get; }
  }
}

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs10.IntelliCode
{
  /// <summary>
  /// Holds the flags that the platform sets, and runs Visual Studio commands.
  /// </summary>
  public class VsIntelliCodeFrontendInterop
  {
    private readonly IVsOleCommandTargetExecuter myCommandExecuter;

    public VsIntelliCodeFrontendInterop(Lifetime lifetime, Rd.Base.RdShell rdShell, IVsOleCommandTargetExecuter commandExecuter) =>
      myCommandExecuter = commandExecuter;

    public IProperty<bool> DisableWholeLineCompletions { get; } = new Property<bool>(nameof(DisableWholeLineCompletions));
    public IProperty<bool> DisableGitHubCopilot { get; } = new Property<bool>(nameof(DisableGitHubCopilot));
    public IProperty<bool> IsGitHubCopilotInstalled { get; } = new Property<bool>(nameof(IsGitHubCopilotInstalled));

    protected void ExecuteVsCommand(CommandID command) => myCommandExecuter.ExecuteCommand(command);
  }
}

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs16.TextControl.TextControlComponents
{
  /// <summary>
  /// Hides Visual Studio's gray text each time the platform asks, for as long as the lifetime lives.
  /// </summary>
  public class VsTextControlIntelliCodeFrontend16
  {
    protected readonly VsTextControlDevTenEnvoy myEnvoy;
    protected readonly IThreading myThreading;
    protected readonly ILogger myLogger;

    public VsTextControlIntelliCodeFrontend16(Lifetime lifetime, VsTextControlDevTenEnvoy envoy, TransportTextControl tcTransport,
      IThreading threading, ILogger logger, Application.Environment.RunsProducts.ProductConfigurations productConfigurations)
    {
      myEnvoy = envoy;
      myThreading = threading;
      myLogger = logger;
      tcTransport.HideVsGrayTextRequested.Advise(lifetime, _ => HideVsGrayText(lifetime).NoAwait());
    }

    protected virtual Task HideVsGrayText(Lifetime lifetime)
    {
      myLogger.Verbose("No VS suggestion broker: there is no gray text to dismiss.");
      return Task.CompletedTask;
    }
  }
}

namespace JetBrains.Platform.VisualStudio.SinceVs10.TextControl.Intellisense
{
  /// <summary>
  /// What the quick info is asked for.
  /// </summary>
  public class QuickInfoData { }

  public interface IQuickInfoContentProvider
  {
    /// <summary>
    /// The add-in's own quick info content for the data, or null when it has none.
    /// </summary>
    object GetContent(QuickInfoData data);
  }
}

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs16.TextControl.Intellisense
{
  /// <summary>
  /// Adds the add-in's own quick info to Visual Studio's quick info session.
  /// </summary>
  public class VsQuickInfoComponentSinceVs16
  {
    protected static readonly ILogger ourLogger = Logger.GetLogger<VsQuickInfoComponentSinceVs16>();
    private readonly IEnumerable<IQuickInfoContentProvider> myProviders;

    public VsQuickInfoComponentSinceVs16(Lifetime lifetime, Application.Settings.ISettingsStore settingsStore,
      JetBrains.TextControl.DocumentMarkup.IDocumentMarkupManager documentMarkupManager, IEnumerable<IQuickInfoContentProvider> providers,
      IShellLocks locks, ILogger logger, ILazy<Platform.VisualStudio.SinceVs10.DocumentModel.VsDocumentInSyncMoments> docinsync) =>
      myProviders = providers;

    /// <summary>
    /// Appends each provider's content for the data; true when any was added.
    /// </summary>
    public virtual bool AugmentQuickInfoSession(IList<object> sessionItems, QuickInfoData data)
    {
      var added = false;
      foreach (var content in myProviders.Select(provider => provider.GetContent(data)).Where(content => content != null))
      {
        sessionItems.Add(content);
        added = true;
      }

      return added;
    }

    /// <summary>
    /// True when the add-in has its own quick info for the data.
    /// </summary>
    protected bool ShouldRemoveVsQuickInfo(QuickInfoData data) => myProviders.Any(provider => provider.GetContent(data) != null);
  }
}

namespace JetBrains.Platform.VisualStudio.SinceVs16.TextControl.Intellisense.Internal
{
  /// <summary>
  /// Follows the sessions on the text view's session stack and logs their events.
  /// </summary>
  public class VsIntellisenseSessionStackLoggerSinceVs16
  {
    private readonly ILogger myLogger;

    public VsIntellisenseSessionStackLoggerSinceVs16(Lifetime lifetime, ILogger logger,
      Lazy<Optional<IIntellisenseSessionStackMapService>> service, VsTextControlDevTenEnvoy textControlEnvoy)
    {
      myLogger = logger;
      var mapService = service.Value;
      if (!mapService.HasValue) return;

      var stack = mapService.Value.GetStackForTextView(textControlEnvoy.VsTextView as ITextView);
      var sessionDefinitions = new Dictionary<IIntellisenseSession, LifetimeDefinition>();
      foreach (var session in stack.Sessions) Start(session);

      NotifyCollectionChangedEventHandler onChanged = (_, args) =>
      {
        foreach (IIntellisenseSession session in args.OldItems ?? Array.Empty<object>())
          if (sessionDefinitions.TryGetValue(session, out var definition))
          {
            sessionDefinitions.Remove(session);
            definition.Terminate();
          }
        foreach (IIntellisenseSession session in args.NewItems ?? Array.Empty<object>())
          Start(session);
      };
      INotifyCollectionChanged sessions = stack.Sessions;
      lifetime.Bracket(() => sessions.CollectionChanged += onChanged, () => sessions.CollectionChanged -= onChanged);

      void Start(IIntellisenseSession session)
      {
        var definition = sessionDefinitions[session] = new LifetimeDefinition(lifetime);
        ForEachSession(definition.Lifetime, session);
      }
    }

    protected virtual void ForEachSession(Lifetime lifetime, IIntellisenseSession newSession) =>
      LogEvent(newSession, "Session is on the stack.");

    protected void LogEvent(IIntellisenseSession session, string message) => myLogger.Verbose($"{session}: {message}");
  }
}

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs15.UnitTesting.Uwp
{
  public interface IVsUwpDebuggerService
  {
    Task<int> LaunchDebuggerForUWPAppAsync(Guid[] debuggerGuids, string filePath, string packageFullName, string arguments,
      string workingDirectory, string appUserModelId, string targetDeviceId, string projectName, string recipeFile,
      CancellationToken cancellationToken);
  }

  /// <summary>
  /// Launches packaged apps under the debugger through its service.
  /// </summary>
  public class VsUwpDebuggerLauncher<TService> where TService : IVsUwpDebuggerService, new()
  {
    private readonly TService myService = new();

    public Task<int> LaunchDebuggerForUWPAppAsync(Guid[] debuggerGuids, string filePath, string packageFullName, string arguments,
      string workingDirectory, string appUserModelId, string targetDeviceId, string projectName, string recipeFile,
      CancellationToken cancellationToken) =>
      myService.LaunchDebuggerForUWPAppAsync(debuggerGuids, filePath, packageFullName, arguments, workingDirectory,
        appUserModelId, targetDeviceId, projectName, recipeFile, cancellationToken);
  }

  public class Vs15UwpDebuggerLauncher { }
}
