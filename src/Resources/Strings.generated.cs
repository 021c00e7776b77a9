/*
 * Serves localized UI strings from a resource manager that is rebuilt whenever the culture context
 * component changes. Each property looks up its key on every access, so text follows the current
 * culture. While no culture context exists, lookups go to ErrorJetResourceManager.
 */
#pragma warning disable 1591
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Application.I18n;
using JetBrains.Application.I18n.Plurals;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.Resources
{
  [DebuggerNonUserCode]
  public static class Strings
  {
    private static readonly ILogger ourLog = Logger.GetLogger("JetBrains.PsiFeatures.VisualStudio.SinceVs17.Resources.Strings");
    /// <summary>
    /// Replaced on every culture change and set to null when the context goes away. Lazy defers
    /// creating the manager until a string is first requested.
    /// </summary>
    private static Lazy<JetResourceManager> ourResourceManager;

    static Strings()
    {
      CultureContextComponent.Instance.Change.Advise(Lifetime.Eternal, (PropertyChangedEventArgs<CultureContextComponent> args) =>
      {
        // A change event without a new value clears the manager rather than keeping the manager of
        // the old culture.
        var instance = args.HasNew ? args.New : null;
        if (instance != null)
          ourResourceManager = new Lazy<JetResourceManager>(() => instance.CreateResourceManager("JetBrains.PsiFeatures.VisualStudio.SinceVs17.Resources.Strings", typeof(Strings).Assembly));
        else
          ourResourceManager = null;
      });
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static JetResourceManager ResourceManager
    {
      get
      {
        var resourceManager = ourResourceManager;
        // The field is read once into a local, so a concurrent culture change can't null it
        // between the check and the use.
        return resourceManager == null ? ErrorJetResourceManager.Instance : resourceManager.Value;
      }
    }

    public static string Choice(string format, params object[] args)
    {
      var formatter = ResourceManager.ChoiceFormatter;
      // Returns "???" when no choice formatter is available, instead of formatting.
      return formatter == null ? "???" : string.Format((IFormatProvider) formatter, format, args);
    }

    public static string PredictiveDebugger_Text => ResourceManager.GetString("PredictiveDebugger_Text", null);
    public static string ShowPredictedValuesBeta_Text => ResourceManager.GetString("ShowPredictedValuesBeta_Text", null);
    public static string StartPredictiveDebuggerAutomatically_Text => ResourceManager.GetString("StartPredictiveDebuggerAutomatically_Text", null);
  }
}
