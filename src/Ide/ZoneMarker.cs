/*
 * Declares the zones that components in this namespace require: document model, Visual Studio text
 * controls, project model, PSI features implementation and the Rd framework.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Platform.RdFramework;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.VsIntegration.Zones;
using JetBrains.DocumentModel;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.Ide
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDocumentModelZone>, IRequire<IVsTextControlsZone>,
    IRequire<IProjectModelZone>, IRequire<PsiFeaturesImplZone>, IRequire<IRdFrameworkZone>
  {
  }
}
