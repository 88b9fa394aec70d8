/*
 * Provides a fluent registration API over BaseContainer. Bind<T>() registers a Binding at once and
 * hands it to FluentConfigAfterBind and FluentConfigAfterTo, which fill in its target type, name
 * and scope in place. WhenInstantiating<T>() fetches an InjectionDefinition for T.
 * FluentConfigAfterInstantiating and FluentConfigAfterForParam then record which constructor to
 * use and which binding names go into properties and constructor parameters. The fluent objects
 * only change objects the container already holds, so no final commit call is needed; Get<T> and
 * GetAll<T> resolve through the same BaseContainer.
 */
using System;
using System.Collections.Generic;
using DIApi.Base;

namespace DIApi.Methods
{
    public class DIContainer
    {
        private BaseContainer baseContainer = new BaseContainer();
        public DIContainer()
        {
        }

        public T Get<T>()
        {
            // Passes null as the name; what null selects is left to BaseContainer.Get.
            return Get<T>(null);
        }
        public T Get<T>(string name)
        {
            // The object from the base container is cast to T here, so a result of the wrong type
            // throws InvalidCastException at this call.
            return (T)baseContainer.Get(typeof(T), name);
        }


        public IEnumerable<T> GetAll<T>()
        {
            return baseContainer.GetAll<T>();
        }

        public FluentConfigAfterBind<T> Bind<T>()
        {
            var binding = new Binding
            {
                From = typeof(T)
            };
            // The binding is registered before To<TImpl>() runs, so until then it has only From
            // set; later fluent calls change this same registered object.
            baseContainer.AddBinding(binding);

            return new FluentConfigAfterBind<T>(binding);
        }

        public FluentConfigAfterInstantiating<T> WhenInstantiating<T>() where T:class
        {
            // The definition comes from the base container, and the returned config writes into it
            // directly.
            InjectionDefinition injectionDef = baseContainer.GetOrCreateInjectionDefinition(typeof(T));

            return new FluentConfigAfterInstantiating<T>(injectionDef);


        }
    }

    public class FluentConfigAfterBind<T>
    {
        private readonly Binding binding;

        internal FluentConfigAfterBind(Binding binding)
        {
            this.binding = binding;
        }

        /// <summary>
        /// The TImpl : T constraint makes the compiler reject an implementation type that is not
        /// assignable to T.
        /// </summary>
        public FluentConfigAfterTo<T> To<TImpl>() where TImpl : T
        {
            binding.To = typeof(TImpl);
            return new FluentConfigAfterTo<T>(binding);
        }
    }

    public class FluentConfigAfterInstantiating<T>
    {
        private InjectionDefinition injectionDef;

        internal FluentConfigAfterInstantiating(InjectionDefinition injectionDef)
        {
            this.injectionDef = injectionDef;
        }

        // ctor injection
        public FluentConfigAfterInstantiating<T> UseConstructorWithNoParams()
        {
            UseConstructorWithTypes();
            return this;
        }
        public FluentConfigAfterInstantiating<T> UseConstructorWithTypes<T1>()
        {
            UseConstructorWithTypes(typeof(T1));
            return this;
        }
        public FluentConfigAfterInstantiating<T> UseConstructorWithTypes<T1, T2>()
        {
            UseConstructorWithTypes(typeof(T1), typeof(T2));
            return this;
        }
        public FluentConfigAfterInstantiating<T> UseConstructorWithTypes<T1, T2, T3>()
        {
            UseConstructorWithTypes(typeof(T1), typeof(T2), typeof(T3));
            return this;
        }
        public FluentConfigAfterInstantiating<T> UseConstructorWithTypes<T1, T2, T3, T4>()
        {
            UseConstructorWithTypes(typeof(T1), typeof(T2), typeof(T3), typeof(T4));
            return this;
        }
        public FluentConfigAfterInstantiating<T> UseConstructorWithTypes<T1, T2, T3, T4, T5>()
        {
            UseConstructorWithTypes(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));
            return this;
        }
        /// <summary>
        /// Type.GetConstructor matches public instance constructors by exact parameter types in
        /// order; the empty array from UseConstructorWithNoParams selects the parameterless one. A
        /// later call replaces the Ctor chosen earlier.
        /// </summary>
        private void UseConstructorWithTypes(params Type[] types)
        {
            var ctor = injectionDef.Type.GetConstructor(types);
            if (ctor == null)
                throw new ArgumentException("No constructor with the given types found.");
            injectionDef.Ctor = ctor;
        }

        // set binding for property
        public FluentConfigAfterForParam<T> ForProperty(string propertyName)
        {
            var propertyBinding = new PropertyBinding
            {
                PropertyName = propertyName
            };
            // The entry is added before Inject is called, so an entry never followed by Inject or
            // InjectDefault keeps ToBinding unset.
            injectionDef.Properties.Add(propertyBinding);

            return new FluentConfigAfterForParam<T>(propertyBinding, this);
        }

        public FluentConfigAfterForParam<T> ForConstructorParam(string paramName)
        {
            var ctorParamBinding = new CtorParameterBinding
            {
                ParamName = paramName
            };
            injectionDef.CtorParameters.Add(ctorParamBinding);

            return new FluentConfigAfterForParam<T>(ctorParamBinding, this);
        }
    }

    public class FluentConfigAfterForParam<T>
    {
        private readonly Binding binding;
        private readonly FluentConfigAfterInstantiating<T> configAfterInst;

        internal FluentConfigAfterForParam(Binding binding, FluentConfigAfterInstantiating<T> configAfterInst)
        {
            this.binding = binding;
            this.configAfterInst = configAfterInst;
        }

        /// <summary>
        /// Stores the binding name on the property or parameter entry and returns the parent
        /// config, so the chain can go on with further ForProperty, ForConstructorParam or
        /// constructor calls.
        /// </summary>
        public FluentConfigAfterInstantiating<T> Inject(string bindingName)
        {
            binding.ToBinding = bindingName;
            return configAfterInst;
        }

        public FluentConfigAfterInstantiating<T> InjectDefault()
        {
            // Passes null, the same value Get<T>() passes as a name.
            return Inject(null);
        }
    }

    public class FluentConfigAfterTo<T>
    {
        private Binding binding;

        internal FluentConfigAfterTo(Binding binding)
        {
            this.binding = binding;
        }

        /// <summary>
        /// This setter and the scope setters below each overwrite one field of the shared binding,
        /// so the last call of a kind in a chain wins.
        /// </summary>
        public FluentConfigAfterTo<T> Named(string name)
        {
            binding.Name = name;

            return this;
        }


        public FluentConfigAfterTo<T> InSingletonScope()
        {
            binding.Scope = Scope.Singleton;

            return this;
        }

        public FluentConfigAfterTo<T> InThreadScope()
        {
            binding.Scope = Scope.Thread;

            return this;
        }

        public FluentConfigAfterTo<T> InTransientScope()
        {
            binding.Scope = Scope.Transient;

            return this;
        }
    }
}
