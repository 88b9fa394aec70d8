namespace DIApi.Base
{
  /// <summary>
  /// Adds a property name filter; null matches any property.
  /// </summary>
  public class PropertyBinding : Binding
  {
    public string PropertyName { get; set; } 
  }
}
