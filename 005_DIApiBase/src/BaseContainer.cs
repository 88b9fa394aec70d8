/*
 * Resolves object graphs by reflection. Get or GetAll picks a registered Binding by requested type
 * and name, and CreateInstance maps it to a concrete type, returns a cached singleton or
 * per-thread instance, or builds a new one. Building looks up the type's InjectionDefinition
 * (asking the callback on a miss), chooses a constructor, and resolves each constructor argument
 * and injected property by calling Get again. Bindings and definitions are plain lists searched in
 * insertion order, so the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DIApi.Base
{
  public class BaseContainer
  {
    /// <summary>
    /// Called with a type that has no InjectionDefinition yet; the list is searched again right
    /// after, so a definition the callback adds through GetOrCreateInjectionDefinition is used for
    /// that same creation.
    /// </summary>
    private readonly Action<System.Type> requestInjectionDefinitionForType;
    private readonly List<Binding> bindings = new List<Binding>();
    private readonly List<InjectionDefinition> injectionDefs = new List<InjectionDefinition>();

    public BaseContainer(Action<System.Type> requestInjectionDefinitionForType = null)
    {
      this.requestInjectionDefinitionForType = requestInjectionDefinitionForType;
    }

    public void AddBinding(Binding binding)
    {
      bindings.Add(binding);
    }

    public InjectionDefinition GetOrCreateInjectionDefinition(Type type)
    {
      // Keyed by exact Type equality, so repeated calls for one type return the same definition
      // and edits accumulate on it.
      var injectionDef = injectionDefs.FirstOrDefault(d => d.Type == type);
      if (injectionDef == null)
      {
        injectionDef = new InjectionDefinition { Type = type };
        injectionDefs.Add(injectionDef);
      }
      return injectionDef;
    }

    /// <summary>
    /// Return a new object instance for the given type and optionally also for a given name
    /// </summary>
    /// <param name="t">The type of the object to be created.</param>
    /// <param name="name">Optional name to use for the binding</param>
    /// <returns></returns>
    public object Get(Type t, string name)
    {
      // Name must match exactly, including null, so an unnamed request ignores named bindings:
      // with only From=ILog, Name="audit" registered, Get(typeof(ILog), null) tries to construct
      // ILog itself and fails for lack of public constructors.
      var binding = bindings.FirstOrDefault(b => b.From == t && b.Name == name);
      if (binding == null && name != null)
      {
        throw new ArgumentException("No binding for type " + t.Name + " and name \"" + name + "\" exists.");
      }
      return CreateInstance(t, binding);
    }

    /// <summary>
    /// Returns all binding instances for a given type
    /// </summary>
    /// <typeparam name="T">The type for which all instances should be resolved</typeparam>
    /// <returns></returns>
    public IEnumerable<T> GetAll<T>()
    {
      // Deferred: nothing is created until enumeration, and enumerating twice creates transient
      // instances twice, while singleton and thread scopes return their cached objects.
      return bindings.Where(b => b.From == typeof(T)).Select(b => (T)CreateInstance(typeof(T), b));
    }

    #region Private Methods

    private object CreateInstance(Type t, Binding binding)
    {
      if (binding != null)
      {
        // A binding without To builds the requested type itself; the definition and constructor
        // below are looked up for this mapped type.
        t = binding.To ?? t;
        if (binding.Scope == Scope.Singleton && binding.SingletonInstance != null)
          return binding.SingletonInstance;
        if (binding.Scope == Scope.Thread && binding.ThreadInstance.Value != null)
          return binding.ThreadInstance.Value;
      }

      var injectionDef = GetInjectionDefinition(t);
      var ctor = GetCtorForInjection(t, injectionDef);

      // Failures in argument resolution, the constructor call or property injection are wrapped
      // with this type's name, and nested resolutions wrap again at each level.
      try
      {
        object[] parameters = GetInstancesForAllCtorParams(ctor, injectionDef);
        object instance = ctor.Invoke(parameters);

        InjectProperties(instance, injectionDef);

        // Caching happens only after property injection, so an instance whose injection throws is
        // never stored.
        if (binding != null && binding.Scope == Scope.Singleton)
          binding.SingletonInstance = instance;
        if (binding != null && binding.Scope == Scope.Thread)
          binding.ThreadInstance.Value = instance;

        return instance;
      }
      catch (Exception ex)
      {
        throw new Exception("Could not create an instance of " + t.Name + "!\nInner Exception Message: " + ex.Message, ex);
      }
    }

    private InjectionDefinition GetInjectionDefinition(Type t)
    {
      var injectionDef = injectionDefs.FirstOrDefault(d => d.Type == t);
      if (injectionDef == null && requestInjectionDefinitionForType != null)
      {
        requestInjectionDefinitionForType(t);
        injectionDef = injectionDefs.FirstOrDefault(d => d.Type == t);
      }

      return injectionDef;
    }

    private ConstructorInfo GetCtorForInjection(Type t, InjectionDefinition injectionDef)
    {
      // An explicit Ctor in the definition overrides the most-parameters rule.
      if (injectionDef != null && injectionDef.Ctor != null)
        return injectionDef.Ctor;
      else
        return GetCtorWithMostParameters(t);
    }

    /// <summary>
    /// Gets the constructor with the most parameters
    /// </summary>
    /// <param name="t">The type to resolve the ctor for</param>
    /// <returns></returns>
    public ConstructorInfo GetCtorWithMostParameters(Type t)
    {
      var ctors = t.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
      if (ctors.Length == 0)
        throw new ArgumentException("Cannot create an instance of type " + t.Name + " (is not a class or has no public constructors or no valid binding exists)");

      ConstructorInfo maxParamCtor = null;
      foreach (var ctor in ctors)
      {
        // Strict greater-than keeps the first constructor seen on a tie, e.g. of two two-parameter
        // constructors, whichever GetConstructors lists first.
        if (maxParamCtor == null || (ctor.GetParameters().Length > maxParamCtor.GetParameters().Length))
          maxParamCtor = ctor;
      }

      return maxParamCtor;
    }

    /// <summary>
    /// Gets instances for all ctor parameters of a given ctor
    /// </summary>
    /// <param name="ctor">ConstructorInfo</param>
    /// <returns>Array of object instances to be used when creator a new instance via ConstructorInfo.Invoke</returns>
    private object[] GetInstancesForAllCtorParams(ConstructorInfo ctor, InjectionDefinition injectionDef)
    {
      var paramsList = ctor.GetParameters();
      var parameters = new object[paramsList.Length];
      for (int i = 0; i < paramsList.Length; i++)
      {
        var param = paramsList[i];

        // A matching parameter binding redirects to its To type and passes its ToBinding as the
        // binding name for the nested Get; otherwise the parameter's own type is resolved unnamed.
        var paramInjectionBinding = GetCtorParamBinding(param, injectionDef);
        if (paramInjectionBinding != null)
          parameters[i] = Get(paramInjectionBinding.To ?? param.ParameterType, paramInjectionBinding.ToBinding);
        else
          parameters[i] = Get(param.ParameterType, null);

        if (parameters[i] == null)
          throw new ArgumentException("Cannot not create instance for ctor parameter type " + param.ParameterType.Name);
      }
      return parameters;
    }

    private CtorParameterBinding GetCtorParamBinding(ParameterInfo param, InjectionDefinition injectionDef)
    {
      if (injectionDef == null)
        return null;

      // Null From or ParamName acts as a wildcard and the first entry in list order is used, e.g.
      // From=null, ParamName="log" matches a parameter named log of any type.
      return injectionDef.CtorParameters.FirstOrDefault(p =>
        (p.From == null || p.From == param.ParameterType) &&
        (p.ParamName == null || p.ParamName == param.Name));
    }

    private void InjectProperties(object instance, InjectionDefinition injectionDef)
    {
      if (injectionDef == null || injectionDef.Properties.Count == 0)
        return;

      // Properties come from the runtime type, which is the bound To type when one was given.
      var propInfos = instance.GetType().GetProperties();

      foreach (var binding in injectionDef.Properties)
      {
        // Matching is by PropertyName; with both From and PropertyName null, the first public
        // property is taken.
        var prop = propInfos.FirstOrDefault(p =>
          (binding.From == null || p.PropertyType == binding.From) &&
          (binding.PropertyName == null || p.Name == binding.PropertyName));

        // A property binding that matches no property is skipped without error.
        if (prop != null)
        {
          var propValue = Get(binding.To ?? prop.PropertyType, binding.ToBinding);
          prop.SetValue(instance, propValue, null);
        }
      }
    }
    #endregion
  }
}
