// The repository's own use case: a small object graph built with the fluent-method DI container
// (DIApi.Methods), then that same use recorded with ApiEvaluator and its cost table printed.
using System;
using ApiConceptsFramework.FluentApi;
using DIApi.Methods;

namespace Example
{
    public interface ILog
    {
    }

    public class ConsoleLog : ILog
    {
    }

    /// <summary>
    /// Greeter receives its ILog only through its constructor, so resolving a Greeter also needs an
    /// ILog binding.
    /// </summary>
    public class Greeter
    {
        public Greeter(ILog log)
        {
            Log = log;
        }

        public ILog Log { get; private set; }
    }

    public static class Program
    {
        public static void Main()
        {
            var container = new DIContainer();
            container.Bind<ILog>().To<ConsoleLog>().InSingletonScope();
            // Get<Greeter> has to supply Greeter's ILog argument, and the next line prints which
            // ConsoleLog-like type it got.
            var greeter = container.Get<Greeter>();
            Console.WriteLine("Resolved: " + greeter.GetType().Name + " with " + greeter.Log.GetType().Name);
            Console.WriteLine();

            // The evaluator reads member counts from the assembly holding DIContainer.
            var evaluator = new ApiEvaluator(typeof(DIContainer).Assembly);
            evaluator.SetUsings("DIApi.Methods");
            evaluator.Instantiation(() => new DIContainer());
            evaluator.MethodCall<DIContainer>(c => c.Bind<ILog>());
            evaluator.MethodCall<FluentConfigAfterBind<ILog>>(b => b.To<ConsoleLog>());
            // The direct code above discards InSingletonScope's result, so its return value is
            // marked unused.
            evaluator.MethodCall<FluentConfigAfterTo<ILog>>(t => t.InSingletonScope(), returnParameterIsUsed: false);
            evaluator.MethodCall<DIContainer>(c => c.Get<Greeter>());
            // The same chain is also recorded as a whole, apart from its three separate calls.
            evaluator.FluentMethodChain<DIContainer>(c => c.Bind<ILog>().To<ConsoleLog>().InSingletonScope());
            evaluator.EvaluateAndPrintToConsole();
        }
    }
}
