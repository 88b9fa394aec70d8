/*
 * Binding filtered by constructor parameter name; a null ParamName matches any parameter.
 */
namespace DIApi.Base
{
  public class CtorParameterBinding : Binding
  {
    public string ParamName { get; set; }
  }
}
