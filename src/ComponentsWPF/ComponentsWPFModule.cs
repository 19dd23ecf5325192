namespace ComponentsWPF
{
  using Microsoft.Practices.Prism.Modularity;

  /// <summary>
  /// Prism module of the shared views and view models. The shell catalogues it so that this
  /// assembly is loaded with the device modules (the about page reads its version from it). It is
  /// no device module, so it registers nothing: the coordinators create the view models here
  /// themselves.
  /// </summary>
  public class ComponentsWPFModule : IModule
  {
    public void Initialize()
    {
    }
  }
}
