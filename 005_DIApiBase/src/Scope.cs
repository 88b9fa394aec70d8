namespace DIApi.Base
{
  public enum Scope
  {
    Singleton,
    /// <summary>
    /// BaseContainer gives Thread no special handling, so it acts like Transient.
    /// </summary>
    Thread,
    Transient
  }
}
