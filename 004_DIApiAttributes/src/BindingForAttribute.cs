/*
 * Declares a class-level attribute that names the type a class is bound to, with an optional name
 * and a scope that defaults to Transient.
 */
using System;

namespace DIApi.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BindingForAttribute : Attribute
    {
        public Type BoundType { get; private set; }

        public string Name { get; set; }

        public Scope Scope { get; set; }

        public BindingForAttribute(Type boundType)
        {
            BoundType = boundType;
            Scope = Scope.Transient;
        }
    }

    public enum Scope
    {
        Singleton,
        Thread,
        Transient
    }
}
