/*
 * Per-type creation settings: an optional constructor overriding the most-parameters choice, plus
 * constructor-parameter and property bindings consulted in list order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DIApi.Base
{
  public class InjectionDefinition
  {
    public InjectionDefinition()
    {
      CtorParameters = new List<CtorParameterBinding>();
      Properties = new List<PropertyBinding>();
    }

    public Type Type { get; set; }
    public ConstructorInfo Ctor { get; set; }
    public List<CtorParameterBinding> CtorParameters { get; set; }
    public List<PropertyBinding> Properties { get; set; }
  }
}
