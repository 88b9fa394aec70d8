/*
 * One registration mapping a requested type and optional name to a concrete type, plus its scope
 * and the singleton or per-thread instance the container caches on it.
 */
using System;
using System.Threading;

namespace DIApi.Base
{
  public class Binding
  {
    public Binding()
    {
      Scope = Scope.Transient;
      ThreadInstance = new ThreadLocal<object>();
    }

    public Type From { get; set; }
    public Type To { get; set; }
    public string Name { get; set; }
    public Scope Scope { get; set; }
    public string ToBinding { get; set; }
    public object SingletonInstance { get; set; }
    public ThreadLocal<object> ThreadInstance { get; private set; }
  }
}
