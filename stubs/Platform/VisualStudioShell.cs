// Stand-in for Visual Studio's shell framework (ServiceProvider.GlobalProvider, ThreadHelper,
// VSConstants, ErrorHandler), which works only inside Visual Studio.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio.Shell
{
  /// <summary>
  /// The global services, which the host registers.
  /// </summary>
  public class ServiceProvider : IServiceProvider
  {
    private readonly Dictionary<Type, object> myServices = new();

    public static ServiceProvider GlobalProvider { get; } = new();

    public void AddService(Type serviceType, object service)
    {
      lock (myServices) myServices[serviceType] = service;
    }

    public object GetService(Type serviceType)
    {
      lock (myServices) return myServices.TryGetValue(serviceType, out var service) ? service : null;
    }
  }

  public static class ThreadHelper
  {
    /// <summary>
    /// There is no UI thread to pump here: switching to the "main thread" from another thread
    /// continues on the thread pool.
    /// </summary>
    public static JoinableTaskFactory JoinableTaskFactory { get; } =
      new JoinableTaskContext(null, new SynchronizationContext()).Factory;
  }
}

namespace Microsoft.VisualStudio
{
  public static class VSConstants
  {
    public static class DebugEnginesGuids
    {
      public static readonly Guid NativeOnly_guid = new("3b476d35-a401-11d2-aad4-00c04f990171");
    }

    public static class DebugPortSupplierGuids
    {
      public static readonly Guid NoAuth_guid = new("3b476d38-a401-11d2-aad4-00c04f990171");
    }
  }

  public static class ErrorHandler
  {
    public static int ThrowOnFailure(int hr)
    {
      if (hr < 0) Marshal.ThrowExceptionForHR(hr);
      return hr;
    }
  }
}
