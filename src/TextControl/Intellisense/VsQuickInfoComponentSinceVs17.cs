using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.Environment.RunsProducts;
using JetBrains.Application.Parts;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;
using JetBrains.PsiFeatures.VisualStudio.SinceVs16.TextControl.Intellisense;
using JetBrains.Platform.VisualStudio.SinceVs10.DocumentModel;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl.Intellisense;
using JetBrains.ProjectModel;
using JetBrains.Util;
using JetBrains.TextControl.DocumentMarkup;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Utilities;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense
{
  /// <summary>
  /// Keeps only one quick info popup when the IDE shows its own popup alongside the replacement
  /// one.
  /// </summary>
  [SolutionComponent(Instantiation.ContainerAsyncPrimaryThread)]
  public class VsQuickInfoComponentSinceVs17 : VsQuickInfoComponentSinceVs16
  {
    public VsQuickInfoComponentSinceVs17(Lifetime lifetime, ISettingsStore settingsStore,
      IDocumentMarkupManager documentMarkupManager, IEnumerable<IQuickInfoContentProvider> providers,
      IShellLocks locks, ILogger logger, ILazy<VsDocumentInSyncMoments> docinsync) : base(lifetime, settingsStore,
      documentMarkupManager, providers, locks, logger, docinsync)
    {
    }

    public override bool AugmentQuickInfoSession([NotNull] IList<object> sessionItems, [NotNull] QuickInfoData data)
    {
      // since VS ~18.2 double quick info often appear:
      // first - standard VS one (with "string" keyword highlighting, etc.)
      // second - replaced by VsQuickInfoComponentSinceVs16.AugmentQuickInfoSession
      // Detect such native VS quick info in the queue and remove it.
      var vsQuickInfo = ShouldRemoveVsQuickInfo(data) ? TryGetVsQuickInfo(sessionItems) : null;

      // The native popup is taken out before the base call so the base logic never sees it, then
      // added back at the end of the list.
      var result = base.AugmentQuickInfoSession(sessionItems, data);

      if (vsQuickInfo != null)
        sessionItems.Add(vsQuickInfo);

      return result;

      // Matches only the exact shape of the native popup and returns null on any difference. Any
      // error is logged and treated as no match.
      static object TryGetVsQuickInfo(IList<object> sessionItems)
      {
        try
        {
          if (sessionItems.Count == 0) return null;
          var containerElement = sessionItems.OfType<ContainerElement>().LastOrDefault();
          if (containerElement == null) return null;
          // quick info element
          var quickInfoElement = containerElement.Elements.LastOrDefault() as ContainerElement;
          if (quickInfoElement == null || quickInfoElement.Style != ContainerElementStyle.Wrapped) return null;
          // list of classified text elements
          foreach (var item in quickInfoElement.Elements)
          {
            // Each child must be a classified text element with exactly one plain "text" run.
            if (!(item is ClassifiedTextElement cte)) return null;
            if (!(cte.Runs is ICollection<ClassifiedTextRun> runs) || runs.Count != 1) return null;
            var first = runs.First();
            if (first.ClassificationTypeName != "text") return null;
            // the whole element's text split to separate runs with navigation_action set differently
            // Example for System.Linq.Enumerable.TryGetNonEnumeratedCount<TSource>:
            // 3 elements, each with 1 "run":
            // run 1 not navigation action, with text "(Extension) IEnumerable<TSource> | System.Linq"
            // run 2 with navigation action and text "System"
            // run 3 with navigation action and text "Linq"
            if (first.NavigationAction == null && !first.Text.Contains(" | ")) return null;
          }
          // On a match, the outer container is removed from the session items and the wrapped one
          // is returned.
          sessionItems.Remove(containerElement);
          return quickInfoElement;
        }
        catch (System.Exception e)
        {
          ourLogger.Verbose(e);
        }
        return null;
      }
    }
  }
}
