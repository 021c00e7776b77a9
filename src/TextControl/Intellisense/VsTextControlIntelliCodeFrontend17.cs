/*
 * Hides VS gray text by finding an IntelliCode suggestion broker among the text view's properties
 * and asking its current session, through reflection, to dismiss itself. Without a broker it falls
 * back to the base class behavior. The broker is cached in a field after the first successful
 * lookup, while the session is read again on each call. A lazily built reflection handle to a
 * CompletionState constructor is also prepared, and a failed lookup is logged.
 */
using System;
using JetBrains.Application.Environment.RunsProducts;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.Parts;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Collections;
using JetBrains.Lifetimes;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl;
using JetBrains.ProjectModel;
using JetBrains.Reflection;
using JetBrains.TextControl;
using JetBrains.TextControl.Transport;
using JetBrains.Threading;
using JetBrains.Util;
using JetBrains.Util.DevEnv;
using JetBrains.VsIntegration;
using JetBrains.VsIntegration.Interop;
using Microsoft.VisualStudio.Language.Proposals;
using Microsoft.VisualStudio.Language.Suggestions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Utilities;
using Lazy = JetBrains.Util.Lazy;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense
{
  [VsTextControlComponent(Instantiation.ContainerAsyncPrimaryThread)]
  public class VsTextControlIntelliCodeFrontend17 : PsiFeatures.VisualStudio.SinceVs16.TextControl.TextControlComponents.VsTextControlIntelliCodeFrontend16
  {
    /// <summary>
    /// The dismiss reason is kept as a plain int because DismissAsync is invoked by name through
    /// reflection.
    /// </summary>
    private const int DismissReason = (int)ReasonForDismiss.DismissedBySession;

    private readonly Lazy<ConstructorInfo> myCompletionStateCtor;
    /// <summary>
    /// Null means the broker has not been found yet, so the property search repeats on later calls
    /// until it succeeds.
    /// </summary>
    [CanBeNull] private object myVsSuggestionBroker;

    public VsTextControlIntelliCodeFrontend17(
      Lifetime lifetime,
      VsTextControlDevTenEnvoy envoy,
      TransportTextControl tcTransport,
      IThreading threading,
      ILogger logger,
      ProductConfigurations productConfigurations,
      IVsEnvironmentInformation vsEnvInfo,
      VsReflectionAssemblyTypesCache assemblyTypesCache)
      : base(lifetime, envoy, tcTransport, threading, logger, productConfigurations)
    {
      // The lookup runs once, on first access, inside logger.Catch. A missing type or constructor
      // yields null, and that case is logged with the VS version.
      myCompletionStateCtor = Lazy.Of(() => logger.Catch(() =>
      {
        var vsCompletionState = assemblyTypesCache.TryGetType("Microsoft.VisualStudio.Language",
          "Microsoft.VisualStudio.Language.Proposals.CompletionState");
        // Only a constructor taking exactly (string, SnapshotSpan, bool, ImageElement), in that
        // order, is accepted.
        var completionStateCtor = vsCompletionState?.GetConstructor(new[] {typeof(string), typeof(SnapshotSpan), typeof(bool), typeof(ImageElement)});
        if (completionStateCtor is null)
          logger.Verbose(
            $"Microsoft.VisualStudio.Language.Proposals.CompletionState ctor is not found. VS version: {vsEnvInfo.VsVersion4}.");
        return completionStateCtor;
      }), true);
    }

    protected override async Task HideVsGrayText(Lifetime lifetime)
    {
      var suggestionBroker = TryGetSuggestionBroker();
      if (suggestionBroker == null)
      {
        await base.HideVsGrayText(lifetime);
        return;
      }

      // The broker is looked up before this yield, and the session is read only after it.
      await myThreading.Tasks.YieldTo(lifetime);

      var suggestionSession = TryGetSuggestionSession(suggestionBroker);
      if (suggestionSession != null)
      {
        // DismissAsync is called by name with the dismiss reason and no cancellation. Its returned
        // task, if any, is not awaited, so this method can finish before the dismissal does.
        myLogger.Verbose("Dismissing VS suggestion session.");
        (suggestionSession.InvokeDynamicMethodInfo("DismissAsync", OnError.LogException,
          DismissReason, CancellationToken.None) as Task)?.NoAwait();
      }
      else
        myLogger.Trace("There is no active VS suggestion session.");
    }

    [CanBeNull]
    private object TryGetSuggestionBroker()
    {
      // After the first success the cached broker is returned without scanning the properties
      // again.
      if (myVsSuggestionBroker != null) return myVsSuggestionBroker;

      var vsProperties = ((IPropertyOwner) myEnvoy.VsTextView).Properties;
      var propertyList = vsProperties?.PropertyList;
      if (propertyList == null)
      {
        myLogger.Trace("Text view has no properties. No SuggestionBroker.");
        return null;
      }

      foreach (var (key, value) in propertyList)
      {
        // The broker is recognised by the full name of the Type used as its property key, so no
        // compile-time reference to that type is needed. The first match is cached and returned.
        if (key is Type propertyType && propertyType.FullName == "Microsoft.VisualStudio.IntelliCode.SuggestionService.Implementation.SuggestionBroker")
        {
          myLogger.Trace($"SuggestionBroker found: {StringUtil.QuoteIfNeeded(value?.GetType().AssemblyQualifiedName)}.");
          return myVsSuggestionBroker = value;
        }
      }

      myLogger.Trace("SuggestionBroker is not found among text view properties.");
      return null;
    }

    /// <summary>
    /// A null broker gives null. The Session member is read with OnError.Ignore rather than logging
    /// errors.
    /// </summary>
    [CanBeNull]
    private object TryGetSuggestionSession([CanBeNull] object suggestionBroker) =>
      suggestionBroker?.GetDynamicFieldOrProperty("Session", OnError.Ignore);
  }
}
