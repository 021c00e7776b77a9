/*
 * Lets inherited flags turn off IntelliCode whole-line completions and GitHub Copilot in Visual
 * Studio for as long as each flag stays true. The constructor subscribes to
 * DisableWholeLineCompletions and DisableGitHubCopilot with WhenTrue. Each time a flag becomes
 * true, an action switches the feature off and registers a termination callback that switches it
 * back on if it is still off. Copilot is switched through a toggle command, with its state read
 * from a VS setting. Whole-line completions are switched by reflection on IntelliCode's options
 * singleton, which is located lazily. Watched VS settings are mirrored into live properties so
 * that their changes get logged.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Application.Parts;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.PsiFeatures.VisualStudio.SinceVs10.IntelliCode;
using JetBrains.Rd.Reflection;
using JetBrains.Reflection;
using JetBrains.Util;
using JetBrains.Platform.VisualStudio.SinceVs14.Shell;
using JetBrains.Util.DevEnv;
using JetBrains.Collections.Viewable;
using JetBrains.Util.Special;
using JetBrains.VsIntegration.Interop;
using JetBrains.VsIntegration.Shell.Actions.Revised;
using JetBrains.Rd.Base;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.IntelliCode
{
  [RdExt]
  [SolutionComponent(InstantiationEx.LegacyDefault)]
  public class VsIntelliCodeFrontendInterop17 : VsIntelliCodeFrontendInterop
  {
    [UsedImplicitly]
    private static readonly CommandID ourToggleWholeLineCompletionCommand = new CommandID(
      new Guid("17a6adf2-4a28-4804-86c3-238cdcfc948e"),
      256
    );

    private static readonly Guid ourCopilotGroupGuid = new Guid("04F922B4-B0A6-4A29-B759-50149B4C1EA0");
    /// <summary>
    /// This command flips Copilot's global state rather than setting it, so callers check the
    /// current state first; running it blindly could turn Copilot on instead of off.
    /// </summary>
    private static readonly CommandID ourCopilotToggleGloballyEnabledCommand = new CommandID(ourCopilotGroupGuid, 4131);

    /// <summary>
    /// VS setting read by IsGitHubCopilotEnabledInVisualStudio; when the setting is missing,
    /// Copilot counts as enabled.
    /// </summary>
    private const string IsCopilotEnabledOptionName = "GitHub.Copilot.IsGloballyEnabled";

    private readonly VsSettingsManagerSinceVs14 myVsSettingsManager;
    private readonly ILogger myLogger;

    public VsIntelliCodeFrontendInterop17(
      Lifetime lifetime,
      [NotNull] RdShell rdShell,
      [NotNull] IVsEnvironmentInformation vsEnvInfo,
      [NotNull] IVsOleCommandTargetExecuter vsCommandExecuter,
      [NotNull] VsReflectionAssemblyTypesCache assemblyTypesCache,
      [NotNull] VsSettingsManagerSinceVs14 vsSettingsManager,
      [NotNull] ILogger logger)
      : base(lifetime, rdShell, vsCommandExecuter)
    {
      // vsEnvInfo and assemblyTypesCache are not stored in fields, only captured by closures.
      // Checking them here makes a null fail at construction rather than later inside a callback.
      if (vsEnvInfo == null) throw new ArgumentNullException(nameof(vsEnvInfo));
      if (assemblyTypesCache == null) throw new ArgumentNullException(nameof(assemblyTypesCache));

      myVsSettingsManager = vsSettingsManager ?? throw new ArgumentNullException(nameof(vsSettingsManager));
      myLogger = logger ?? throw new ArgumentNullException(nameof(logger));

      // The live property serves only to log changes to the whole-line option; the setting is read
      // as a long that defaults to 1, and the property is not kept.
      GetLiveIntelliCodeOption(lifetime, VsIntelliCodeOptionsInterop.WholeLineCompletionsOptionName, 1L).LogChanges(lifetime, myLogger);

      // Created on the first true period and reused in later ones through the captured variable,
      // so the reflective lookup of the IntelliCode instance happens once at most.
      VsIntelliCodeOptionsInterop optionsInterop = null;
      DisableWholeLineCompletions.WhenTrue(
        lifetime,
        lt =>
        {
          optionsInterop ??= new VsIntelliCodeOptionsInterop(assemblyTypesCache, logger);
          optionsInterop.DisableWholeLineCompletions(lt);
        }
      );

      // Installation is checked only once, at construction.
      IsGitHubCopilotInstalled.SetValue(IsGitHubCopilotInstalledInVisualStudio());

      // When Copilot is not installed, nothing subscribes to DisableGitHubCopilot, so setting that
      // flag has no effect here.
      if (IsGitHubCopilotInstalled.Value)
      {
        GetLiveVsOption(lifetime, IsCopilotEnabledOptionName, true).LogChanges(lifetime, myLogger);
        DisableGitHubCopilot.WhenTrue(lifetime, DisableGitHubCopilotGlobally);
      }

      bool IsGitHubCopilotInstalledInVisualStudio()
      {
        // Treats Copilot as installed when any installed product's name starts with
        // "CopilotPackage", compared case-insensitively.
        var isInstalled = InstalledProduct
          .GetInstalledProducts(vsEnvInfo)
          .Any(product => product.Name.StartsWith("CopilotPackage", StringComparison.OrdinalIgnoreCase));

        logger.Verbose($"GitHub Copilot is installed? {isInstalled}");
        return isInstalled;
      }
    }

    /// <summary>
    /// Runs each time DisableGitHubCopilot becomes true, and its lifetime ends when the flag turns
    /// false or the component goes away. On termination the toggle runs again only if Copilot is
    /// still off, so a Copilot that the user re-enabled in the meantime is not switched back off.
    /// </summary>
    private void DisableGitHubCopilotGlobally(Lifetime lifetime)
    {
      if (!IsGitHubCopilotEnabledInVisualStudio())
      {
        myLogger.Verbose("Disabling GitHub Copilot requested, but Copilot is not enabled now.");
        return;
      }

      myLogger.Verbose("Disabling GitHub Copilot.");
      ExecuteVsCommand(ourCopilotToggleGloballyEnabledCommand);

      lifetime.OnTermination(() =>
      {
        var isEnabled = IsGitHubCopilotEnabledInVisualStudio();
        myLogger.Verbose($"Reenabling GitHub Copilot. Is Copilot enabled now? {isEnabled}");

        if (!isEnabled)
          ExecuteVsCommand(ourCopilotToggleGloballyEnabledCommand);
      });
    }

    /// <summary>
    /// A missing setting counts as enabled, matching the default that GetLiveVsOption uses for the
    /// same name.
    /// </summary>
    private bool IsGitHubCopilotEnabledInVisualStudio() =>
      myVsSettingsManager.GetValueOrDefault(IsCopilotEnabledOptionName, true);

    /// <summary>
    /// Seeds a property with the current setting and re-reads it whenever VsSettingChanged reports
    /// the same name, compared case-insensitively. Null names are ignored, and the subscription
    /// ends with the lifetime.
    /// </summary>
    private IProperty<T> GetLiveVsOption<T>(Lifetime lifetime, string optionName, T defaultValue)
    {
      var property = new Property<T>(optionName, myVsSettingsManager.GetValueOrDefault(optionName, defaultValue));
      myVsSettingsManager.VsSettingChanged.Advise(lifetime, name =>
      {
        if (name != null && optionName.Equals(name, StringComparison.OrdinalIgnoreCase))
          property.Value = myVsSettingsManager.GetValueOrDefault(optionName, defaultValue);
      });

      return property;
    }

    /// <summary>
    /// Prefixes the IntelliCode namespace, so "WholeLineCompletions" becomes
    /// "Microsoft.VisualStudio.IntelliCode.WholeLineCompletions".
    /// </summary>
    private IProperty<T> GetLiveIntelliCodeOption<T>(Lifetime lifetime, string optionName, T defaultValue) =>
      GetLiveVsOption(lifetime, $"Microsoft.VisualStudio.IntelliCode.{optionName}", defaultValue);

    /// <summary>
    /// Reflection wrapper around IntelliCode's options singleton. When the singleton can't be
    /// found, every accessor treats the option as false.
    /// </summary>
    private class VsIntelliCodeOptionsInterop
    {
      public const string WholeLineCompletionsOptionName = "WholeLineCompletions";
      public const string CommitGrayTextOnRightArrowKeyOptionName = "CommitGrayTextOnRightArrowKey";

      private readonly ILogger myLogger;
      /// <summary>
      /// Holds the singleton, or null if the type, its Instance member or a boolean
      /// WholeLineCompletions value can't be found. Lazy caches that null as well, so a failed
      /// lookup is not retried.
      /// </summary>
      private readonly Lazy<object> myIntelliCodeOptionsInstance;

      public VsIntelliCodeOptionsInterop(
        VsReflectionAssemblyTypesCache typesCache,
        ILogger logger)
      {
        myLogger = logger;
        myIntelliCodeOptionsInstance = Lazy.Of(() =>
        {
          var intelliCodeOptionsType = typesCache.TryGetType(
            "Microsoft.VisualStudio.IntelliCode", "Microsoft.VisualStudio.IntelliCode.Core.Settings.IntelliCodeOptions");
          // The type is looked up by assembly name and full type name; a null result leaves the
          // feature inert.
          if (intelliCodeOptionsType == null)
            return null;

          // The instance is accessed either via "Instance" field or via "Instance" property.
          try
          {
            object instance = null;
            var instanceField = intelliCodeOptionsType.GetField(
              "Instance",
              BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // The static field is preferred, and the property is consulted only when no field
            // named Instance exists.
            if (instanceField != null)
            {
              instance = instanceField.GetValue(null);
            }
            else
            {
              var property = intelliCodeOptionsType.GetProperty(
                "Instance",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty
              );
              if (property != null && property.CanRead)
                instance = property.GetValue(null);
            }

            if (instance == null)
              return null;

            // Accepts the instance only if WholeLineCompletions reads as a bool, which is the
            // shape that the accessors and SetUserValue calls rely on.
            if (instance.GetDynamicFieldOrProperty(WholeLineCompletionsOptionName, OnError.Verbose(logger)) is bool)
              return instance;

            logger.Warn(
              $"Could not get boolean field or property {WholeLineCompletionsOptionName} from {instance.GetType().AssemblyQualifiedName.QuoteIfNeeded()}."
            );
          }
          catch (Exception ex)
          {
            logger.Error(
              ex,
              $"Failed to read static Instance field or property from type {intelliCodeOptionsType.AssemblyQualifiedName.QuoteIfNeeded()}."
            );
          }

          // Reached after the warning or after a caught reflection failure.
          return null;
        }, true);
      }

      [PublicAPI]
      public bool IsWholeLineCompletionsEnabled()
      {
        var value = myIntelliCodeOptionsInstance.Value?.GetDynamicFieldOrProperty(WholeLineCompletionsOptionName, OnError.Ignore);
        // Null instance, missing member or non-bool value all give false.
        return value is bool b && b;
      }

      [PublicAPI]
      public bool CommitGrayTextOnRightArrowKey()
      {
        var value = myIntelliCodeOptionsInstance.Value?.GetDynamicFieldOrProperty(CommitGrayTextOnRightArrowKeyOptionName, OnError.Ignore);
        return value is bool b && b;
      }

      /// <summary>
      /// Switches the option off only if it currently reads true, so an option the user already had
      /// off is never turned on at termination. On termination it is set back to true only if it
      /// still reads false.
      /// </summary>
      public void DisableWholeLineCompletions(Lifetime lifetime)
      {
        var instance = myIntelliCodeOptionsInstance.Value;
        var currentValue = instance?.GetDynamicFieldOrProperty(WholeLineCompletionsOptionName, OnError.Ignore);
        // A null instance also lands here, so past this check instance is non-null, which is why
        // the closures below use it without a null check.
        if (!(currentValue is bool) || !(bool) currentValue)
        {
          myLogger.Verbose("Disabling IntelliCode Whole Line Completions requested, but it is not enabled now.");
          return;
        }

        myLogger.Verbose("Disabling IntelliCode Whole Line Completions.");
        SetValue(false);

        lifetime.OnTermination(() =>
        {
          var value = instance.GetDynamicFieldOrProperty(WholeLineCompletionsOptionName, OnError.Ignore);
          myLogger.Verbose($"Reenabling IntelliCode Whole Line Completions. Is it enabled now? {value.QuoteIfNeeded()}");

          if (value is bool && !(bool) value)
            SetValue(true);
        });

        // Calls the generic SetUserValue<bool> reflectively with the option name and the new
        // value; failures are logged as warnings rather than thrown.
        void SetValue(bool value)
        {
          // We always want to pass `isUserOption: true` in our case.
          instance.InvokeDynamicGenericMethodInfo<bool>(
            "SetUserValue",
            OnError.Warn(myLogger),
            WholeLineCompletionsOptionName,
            true,
            value,
            true
          );
        }
      }
    }
  }
}
