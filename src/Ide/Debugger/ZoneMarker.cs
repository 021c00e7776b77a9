/*
 * Declares that components in this namespace require the Visual Studio debugger zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services.DebuggerVs;
using JetBrains.VsIntegration.Zones;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.Ide.Debugger
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IVsDebuggerZone>
  {
  }
}
