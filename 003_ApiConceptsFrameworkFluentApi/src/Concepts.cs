/*
 * Holds one shared instance of each of seven basic concept types from
 * ApiConceptsFramework.Concepts. Fluent API code can refer to a concept by this short name instead
 * of creating a new object. Because every field is static readonly, the same instance is returned
 * on every access, so references to it can be compared.
 */
namespace ApiConceptsFramework.FluentApi
{
  class Concepts
  {
    public static readonly ApiConceptsFramework.Concepts.ClassUsage ClassUsage = new ApiConceptsFramework.Concepts.ClassUsage();

    public static readonly ApiConceptsFramework.Concepts.Instantiation Instantiation = new ApiConceptsFramework.Concepts.Instantiation();

    public static readonly ApiConceptsFramework.Concepts.MethodCall MethodCall = new ApiConceptsFramework.Concepts.MethodCall();

    public static readonly ApiConceptsFramework.Concepts.FieldAccess FieldAccess = new ApiConceptsFramework.Concepts.FieldAccess();

    public static readonly ApiConceptsFramework.Concepts.Inheritance Inheritance = new ApiConceptsFramework.Concepts.Inheritance();

    public static readonly ApiConceptsFramework.Concepts.InterfaceImplementation InterfaceImplementation = new ApiConceptsFramework.Concepts.InterfaceImplementation();

    public static readonly ApiConceptsFramework.Concepts.MemberImplementation MemberImplementation = new ApiConceptsFramework.Concepts.MemberImplementation();
  }
}
