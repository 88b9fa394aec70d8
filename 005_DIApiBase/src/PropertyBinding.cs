namespace DIApi.Base
{
  /// <summary>
  /// PropertyName is not read by BaseContainer; matching uses the inherited Name.
  /// </summary>
  public class PropertyBinding : Binding
  {
    public string PropertyName { get; set; } 
  }
}
