/*
 * Pulls reflection metadata out of lambda expression trees, so the fluent API can name
 * constructors, methods, fields and properties with checked lambdas instead of strings. Each
 * method reads only the lambda's body and throws a plain Exception if the body has a different
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ApiConceptsFramework.FluentApi
{
  static class ExpressionReflectionExtensions
  {
    /// <summary>
    /// Expects a body such as () =&gt; new Foo(1), and returns the constructor that the expression
    /// binds.
    /// </summary>
    public static ConstructorInfo GetConstructorInfo<T>(this Expression<Func<T>> expr)
    {
      var body = expr.Body as NewExpression;
      if (body == null)
        throw new Exception("Expression is not a constructor");
      return body.Constructor;
    }

    public static MethodInfo GetMethodInfo(this LambdaExpression expr)
    {
      // For a body such as x => x.A().B(), this returns only the outermost call, B.
      var body = expr.Body as MethodCallExpression;
      if (body == null)
        throw new Exception("Expression is not a method call");
      return body.Method;
    }

    /// <summary>
    /// Walks from the outermost call inward through each call's receiver, then reverses. For x
    /// =&gt; x.A().B().C(), the walk collects C, B, A, stops at parameter x and returns [A, B, C].
    /// A static call has a null receiver, so the walk ends there.
    /// </summary>
    public static List<MethodInfo> GetChainedMethodInfos(this LambdaExpression expr)
    {
      List<MethodInfo> chainList = new List<MethodInfo>();
      var body = expr.Body as MethodCallExpression;
      if (body == null)
        throw new Exception("Expression is not a method call");
      while (body != null)
      {
        chainList.Add(body.Method);
        body = body.Object as MethodCallExpression;
      }
      chainList.Reverse();
      return chainList;
    }

    public static FieldInfo GetFieldInfo(this LambdaExpression expr)
    {
      var body = expr.Body as MemberExpression;
      if (body == null || !(body.Member is FieldInfo))
        throw new Exception("Expression is not a field access");
      return (FieldInfo)body.Member;
    }

    public static PropertyInfo GetPropertyInfo(this LambdaExpression expr)
    {
      var body = expr.Body as MemberExpression;
      if (body == null || !(body.Member is PropertyInfo))
      {
        // An indexer read such as x => x[0] compiles to a call to get_Item rather than a member
        // access, so it is matched through the declaring type's property whose public getter is
        // that method.
        var bodyIndexerMethod = expr.Body as MethodCallExpression;
        if (bodyIndexerMethod != null && bodyIndexerMethod.Method.Name == "get_Item")
        {
          var indexProperty = bodyIndexerMethod.Method.DeclaringType.GetProperties().FirstOrDefault(p => p.GetGetMethod() == bodyIndexerMethod.Method);
          if (indexProperty == default(PropertyInfo))
            throw new Exception("Expected to find indexer property for expression \"" + expr + "\", but couldn't find it!");
          return indexProperty;
        }
        throw new Exception("Expression is not a property access");
      }
      return (PropertyInfo)body.Member;
    }
  }
}
