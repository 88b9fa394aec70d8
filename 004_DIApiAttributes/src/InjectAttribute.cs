/*
 * Marks a constructor, property or constructor parameter for injection, optionally naming the
 * binding to use; the parameterless form leaves BindingName null.
 */
using System;

namespace DIApi.Attributes
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public string BindingName { get; private set; }

        public InjectAttribute()
        {
        }

        public InjectAttribute(string bindingName)
        {
            BindingName = bindingName;
        }
    }
}
