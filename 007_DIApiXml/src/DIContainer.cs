/*
 * Builds a BaseContainer from an XML configuration and offers typed lookups over it. The
 * constructor calls LoadBindingsFrom, which reads the file through ContainerConfigReader. It
 * registers each binding that has a bindTo target, then turns instantiation rules into injection
 * definitions that choose a constructor and record parameter and property bindings. Type names are
 * resolved through TypeUtils.SearchType, and configuration problems surface as
 * ContainerConfigurationException. LoadBindingsFrom is public, so more files can be loaded into
 * the same container later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DIApi.Base;
using DIApi.Xml.Config;

namespace DIApi.Xml
{
    /// <summary>
    /// Thrown for unknown element names, missing name or type attributes, unresolvable types or a
    /// configured constructor that does not exist.
    /// </summary>
    public class ContainerConfigurationException : Exception
    {
        public ContainerConfigurationException() { }

        public ContainerConfigurationException(string message)
            : base(message)
        { }

        public ContainerConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    public class DIContainer
    {
        /// <summary>
        /// All registration and resolution is delegated to this one instance for the container's
        /// lifetime.
        /// </summary>
        private readonly BaseContainer baseContainer = new BaseContainer();

        public DIContainer(string configFileName)
        {
            LoadBindingsFrom(configFileName);
        }

        /// <summary>
        /// Passes a null name to BaseContainer.
        /// </summary>
        public T Get<T>()
        {
            return Get<T>(null);
        }

        public T Get<T>(string name)
        {
            // A direct cast, so a returned object that is not a T throws InvalidCastException
            // here.
            return (T)baseContainer.Get(typeof(T), name);
        }

        public IEnumerable<T> GetAll<T>()
        {
            return baseContainer.GetAll<T>();
        }

        /// <summary>
        /// All bindings are registered before any instantiation rule is read. An exception partway
        /// leaves the entries already added in the container.
        /// </summary>
        public void LoadBindingsFrom(string configFileName)
        {
            var containerConfig = ContainerConfigReader.Read(configFileName);

            foreach (var bindingConfig in containerConfig.Bindings)
            {
                CreateBinding(bindingConfig);
            }

            foreach (var instConfig in containerConfig.InstantiationRules)
            {
                CreateInjectionDef(instConfig);
            }
        }

        private void CreateBinding(BindingConfig bindingConfig)
        {
            // A binding without bindTo is skipped without error, even if its type is unknown,
            // because types are resolved only inside this branch.
            if (bindingConfig.BindTo != null)
            {
                // Scope defaults to Singleton when absent. Enum.Parse is case-sensitive here, so a
                // wrong-case or unknown scope throws ArgumentException rather than
                // ContainerConfigurationException.
                var binding = new Binding
                {
                    From = GetType(bindingConfig.Type),
                    To = GetType(bindingConfig.BindTo),
                    Name = bindingConfig.Name,
                    Scope = bindingConfig.Scope != null ? (Scope)Enum.Parse(typeof(Scope), bindingConfig.Scope) : Scope.Singleton
                };
                baseContainer.AddBinding(binding);
            }
        }

        private void CreateInjectionDef(InstantiationConfig instConfig)
        {
            // A rule is applied only if it has a Constructor element, even an empty one, or at
            // least one property. A rule with neither is ignored, and its type is never resolved.
            if (instConfig.ConstructorParams != null || (instConfig.Properties != null && instConfig.Properties.Count > 0))
            {
                var typeFrom = GetType(instConfig.Type);
                var injectionDef = baseContainer.GetOrCreateInjectionDefinition(typeFrom);
                InterpretConstructorParamsConfig(instConfig, typeFrom, injectionDef);
                InterpretPropertyConfig(instConfig, injectionDef);
            }
        }

        private void InterpretConstructorParamsConfig(InstantiationConfig instConfig, Type typeFrom, InjectionDefinition injectionDef)
        {
            if (instConfig.ConstructorParams != null)
            {
                var ctors = typeFrom.GetConstructors();
                // Takes the first public constructor whose parameter names match the configured
                // list in count and order; parameter types are not compared. Example: params a
                // then b match Foo(int a, string b) but not Foo(string b, int a).
                injectionDef.Ctor = ctors.Where(c => ParametersAreEqual(instConfig.ConstructorParams, c.GetParameters())).FirstOrDefault();
                if (injectionDef.Ctor == null)
                    throw new ContainerConfigurationException("Configuration error: Constructor that has been configured for Type " + instConfig.Type + " was not found.");
                // A Param without a binding attribute only helps select the constructor and adds
                // no parameter binding.
                foreach (var ctorParam in instConfig.ConstructorParams.Where(p => p.Binding != null))
                {
                    injectionDef.CtorParameters.Add(new CtorParameterBinding
                    {
                        ParamName = ctorParam.Name,
                        ToBinding = ctorParam.Binding
                    });
                }
            }
        }

        private void InterpretPropertyConfig(InstantiationConfig instConfig, InjectionDefinition injectionDef)
        {
            if (instConfig.Properties != null)
            {
                foreach (var property in instConfig.Properties)
                {
                    // A property name is required, but its binding may be null and is passed on as
                    // is.
                    if (property.Name == null)
                        throw new ContainerConfigurationException("Configuration error: name attribute missing in property configuration.");
                    injectionDef.Properties.Add(new PropertyBinding
                    {
                        PropertyName = property.Name,
                        ToBinding = property.Binding
                    });
                }
            }
        }

        private bool ParametersAreEqual(List<ConstructorParamConfig> paramsConfig, ParameterInfo[] ctorParams)
        {
            // A count mismatch returns before names are checked, so a missing param name throws
            // only when a constructor of the same arity is examined.
            if (paramsConfig.Count != ctorParams.Length)
                return false;

            for (int i = 0; i < paramsConfig.Count; i++)
            {
                if (paramsConfig[i].Name == null)
                    throw new ContainerConfigurationException("Configuration error: name attribute missing in constructor parameter configuration.");
                if (paramsConfig[i].Name != ctorParams[i].Name)
                    return false;
            }

            return true;
        }

        private Type GetType(string typeName)
        {
            // Null here means the type or bindTo attribute was absent in the XML.
            if (typeName == null)
                throw new ContainerConfigurationException("Configuration error: type attribute is empty");

            var type = TypeUtils.SearchType(typeName);
            if (type == null)
                throw new ContainerConfigurationException("Configuration error: No type with name " + typeName + " could be found.");
            return type;
        }
    }
}
