namespace DIApi.Base
{
  public enum Scope
  {
    Singleton,
    /// <summary>
    /// One instance per binding and thread, cached like a singleton on the Binding.
    /// </summary>
    Thread,
    Transient
  }
}
