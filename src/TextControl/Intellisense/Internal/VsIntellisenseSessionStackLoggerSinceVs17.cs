/*
 * Adds light bulb logging to the base session stack logging: when a new intellisense session is an
 * asynchronous light bulb session, a handler writes each SuggestedActionsUpdated status to the
 * log. The handler is attached and detached through the session lifetime's bracket, so it stays
 * subscribed only while that lifetime lasts.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.Parts;
using JetBrains.Lifetimes;
using JetBrains.Util.Special;
using Microsoft.VisualStudio.Language.Intellisense;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl;
using JetBrains.Platform.VisualStudio.SinceVs16.TextControl.Intellisense.Internal;
using JetBrains.Util;
using Microsoft.VisualStudio.Utilities;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense.Internal
{
  [VsTextControlComponent(Instantiation.ContainerAsyncAnyThreadSafe)]
  public class VsIntellisenseSessionStackLoggerSinceVs17 : VsIntellisenseSessionStackLoggerSinceVs16
  {
    public VsIntellisenseSessionStackLoggerSinceVs17(Lifetime lifetime, ILogger logger,
      [NotNull] Lazy<Optional<IIntellisenseSessionStackMapService>> service,
      VsTextControlDevTenEnvoy textControlEnvoy) : base(lifetime, logger, service, textControlEnvoy)
    {
    }

    protected override void ForEachSession(Lifetime lifetime, IIntellisenseSession newSession)
    {
      // The base logging runs first for every session; the light bulb handling only adds to it.
      base.ForEachSession(lifetime, newSession);

      if (newSession is IAsyncLightBulbSession newAsyncLightBulbSession)
      {
        lifetime.Bracket(
          () => { newAsyncLightBulbSession.SuggestedActionsUpdated += SuggestedActionsUpdated; },
          () =>
          {
            newAsyncLightBulbSession.SuggestedActionsUpdated -= SuggestedActionsUpdated;
          });

        // A named local function is used so that the += and -= in the bracket refer to the same
        // method and target, which lets the removal match the subscription.
        void SuggestedActionsUpdated(object _, SuggestedActionsUpdatedArgs args)
        {
          // The status is read and quoted inside a delegate handed to GetStringOrErrorMessage, so
          // the read happens within that helper rather than directly in the handler.
          var suggestedActionsStatus = StringUtil.GetStringOrErrorMessage(() => args.Status.QuoteIfNeeded());
          LogEvent(newAsyncLightBulbSession, $"Suggested actions updated. Status: {suggestedActionsStatus}");
        }
      }
    }
  }
}
