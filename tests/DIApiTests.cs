/*
 * Exercises three dependency injection containers that are all used through Get, named Get and
 * GetAll: one configured by fluent method calls, one by attributes on the classes it scans, and
 * one by an XML file read in its constructor. The small types at the top are the graph they build.
 * ILog has two implementations, Consumer and RepoUser offer several constructors so a test can see
 * which one a container picks, and Broken throws from its constructor so a failure surfaces
 * through NeedsBroken. Each test builds its own container, so bindings made in one test never
 * reach another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DIApi.Attributes;
using Xunit;

namespace Tests.DI
{
    public interface ILog { }
    public class ConsoleLog : ILog { }
    public class FileLog : ILog { }

    public class Svc
    {
        public ILog First { get; set; }
        public ILog Second { get; set; }
    }

    /// <summary>
    /// The three constructors take zero, one and two parameters, so the tests can see which one was
    /// used: Log and Svc stay null unless the chosen constructor sets them.
    /// </summary>
    public class Consumer
    {
        public Consumer() { }
        public Consumer(ILog log) { Log = log; }
        public Consumer(ILog log, Svc svc) { Log = log; Svc = svc; }
        public ILog Log { get; private set; }
        public Svc Svc { get; private set; }
    }

    public class Broken
    {
        public Broken() { throw new InvalidOperationException("boom"); }
    }

    public class NeedsBroken
    {
        public NeedsBroken(Broken broken) { }
    }

    public interface IRepo { }

    /// <summary>
    /// The unnamed binding for IRepo, kept as one object per container; MemRepo below is reached by
    /// its name.
    /// </summary>
    [BindingFor(typeof(IRepo), Scope = DIApi.Attributes.Scope.Singleton)]
    public class DbRepo : IRepo { }

    [BindingFor(typeof(IRepo), Name = "mem")]
    public class MemRepo : IRepo { }

    /// <summary>
    /// The two-parameter constructor is not marked, so a container that picks the constructor with
    /// the most parameters would take it. The test expects the marked one instead, whose parameter
    /// asks for the binding named mem. Other has no attribute and is expected to stay null, while
    /// Named and Default are set.
    /// </summary>
    public class RepoUser
    {
        public RepoUser(IRepo repo, IRepo second) { }

        [Inject]
        public RepoUser([Inject("mem")] IRepo repo) { Repo = repo; }

        public IRepo Repo { get; private set; }
        public IRepo Other { get; set; }
        [Inject("mem")]
        public IRepo Named { get; set; }
        [Inject]
        public IRepo Default { get; set; }
    }

    public class MethodContainerTests
    {
        /// <summary>
        /// Binds ILog twice, ConsoleLog as the unnamed default and FileLog under the name file, so
        /// Get&lt;ILog&gt;() and Get&lt;ILog&gt;("file") give different classes.
        /// </summary>
        private static DIApi.Methods.DIContainer LogContainer()
        {
            var container = new DIApi.Methods.DIContainer();
            container.Bind<ILog>().To<ConsoleLog>();
            container.Bind<ILog>().To<FileLog>().Named("file");
            return container;
        }

        [Fact]
        public void Resolves_bindings_by_type_and_name_and_builds_unbound_classes()
        {
            var container = LogContainer();

            Assert.IsType<ConsoleLog>(container.Get<ILog>());
            Assert.IsType<FileLog>(container.Get<ILog>("file"));
            // GetAll is expected to return one object per binding, in the order they were bound.
            Assert.Equal(new[] { typeof(ConsoleLog), typeof(FileLog) }, container.GetAll<ILog>().Select(l => l.GetType()));
            // A name with no binding is refused rather than falling back to the default binding.
            Assert.Throws<ArgumentException>(() => container.Get<ILog>("unknown"));

            // The constructor with the most parameters, its unbound Svc built from itself.
            var consumer = container.Get<Consumer>();
            Assert.IsType<ConsoleLog>(consumer.Log);
            Assert.NotNull(consumer.Svc);
        }

        [Fact]
        public void Scopes_give_one_object_per_binding_per_thread_or_each_time()
        {
            var container = new DIApi.Methods.DIContainer();
            container.Bind<ILog>().To<ConsoleLog>().InSingletonScope();
            container.Bind<ILog>().To<ConsoleLog>().Named("other").InSingletonScope();
            container.Bind<ILog>().To<FileLog>().Named("file").InThreadScope();
            // This binding gets two scope calls, and the later one is expected to win, so it gives
            // a new object each time.
            container.Bind<ILog>().To<FileLog>().Named("transient").InSingletonScope().InTransientScope();

            Assert.Same(container.Get<ILog>(), container.Get<ILog>());
            // Singleton scope is per binding, not per type: two singleton bindings to ConsoleLog
            // still give two objects.
            Assert.NotSame(container.Get<ILog>(), container.Get<ILog>("other"));
            Assert.NotSame(container.Get<ILog>("transient"), container.Get<ILog>("transient"));

            var onThisThread = container.Get<ILog>("file");
            Assert.Same(onThisThread, container.Get<ILog>("file"));
            ILog onOtherThread = null;
            // Thread scope keeps one FileLog per thread, so a second thread gets its own object;
            // Join makes its result visible before the asserts.
            var thread = new Thread(() => onOtherThread = container.Get<ILog>("file"));
            thread.Start();
            thread.Join();
            Assert.IsType<FileLog>(onOtherThread);
            Assert.NotSame(onThisThread, onOtherThread);
        }

        [Fact]
        public void WhenInstantiating_chooses_constructor_and_injects_parameters_and_properties()
        {
            var container = LogContainer();
            // Picks Consumer(ILog) by its parameter types and feeds its log parameter from the
            // file binding; that constructor never sets Svc, so Svc stays null.
            container.WhenInstantiating<Consumer>().UseConstructorWithTypes<ILog>().ForConstructorParam("log").Inject("file");
            var consumer = container.Get<Consumer>();
            Assert.IsType<FileLog>(consumer.Log);
            Assert.Null(consumer.Svc);

            // Only the named property is injected; First is not configured and stays null.
            container.WhenInstantiating<Svc>().ForProperty("Second").Inject("file");
            var svc = container.Get<Svc>();
            Assert.Null(svc.First);
            Assert.IsType<FileLog>(svc.Second);

            var other = LogContainer();
            other.WhenInstantiating<Consumer>().UseConstructorWithNoParams();
            Assert.Null(other.Get<Consumer>().Log);
            // A later rule for the same type replaces the earlier one, so the two-parameter
            // constructor now gets the unnamed binding, ConsoleLog, for log.
            other.WhenInstantiating<Consumer>().UseConstructorWithTypes<ILog, Svc>().ForConstructorParam("log").InjectDefault();
            Assert.IsType<ConsoleLog>(other.Get<Consumer>().Log);

            // No Consumer constructor takes a single string, so the rule is refused when it is
            // made, before any Get.
            Assert.Throws<ArgumentException>(() => other.WhenInstantiating<Consumer>().UseConstructorWithTypes<string>());
        }

        [Fact]
        public void A_failure_deep_in_the_graph_names_each_level()
        {
            // Assert.Throws matches the exact type, so failures are expected to be wrapped in a
            // plain Exception. Each level of the graph adds one wrapper that names the class it
            // was building.
            var ex = Assert.Throws<Exception>(() => new DIApi.Methods.DIContainer().Get<NeedsBroken>());
            Assert.StartsWith("Could not create an instance of NeedsBroken!", ex.Message);
            Assert.StartsWith("Could not create an instance of Broken!", ex.InnerException.Message);
        }
    }

    public class AttributeContainerTests
    {
        [Fact]
        public void Loads_bindings_and_injects_by_attribute()
        {
            var container = new DIApi.Attributes.DIContainer();
            // Scans the test assembly for BindingFor attributes, which finds DbRepo and MemRepo.
            container.LoadBindingsFrom(typeof(DbRepo).Assembly);

            Assert.IsType<DbRepo>(container.Get<IRepo>());
            Assert.Same(container.Get<IRepo>(), container.Get<IRepo>());
            Assert.IsType<MemRepo>(container.Get<IRepo>("mem"));
            // Both scanned bindings count, the named one included.
            Assert.Equal(2, container.GetAll<IRepo>().Count());

            var user = container.Get<RepoUser>();
            Assert.IsType<MemRepo>(user.Repo);
            Assert.IsType<MemRepo>(user.Named);
            Assert.IsType<DbRepo>(user.Default);
            Assert.Null(user.Other);
        }

        [Fact]
        public void Loads_bindings_from_the_calling_and_all_available_assemblies()
        {
            var current = new DIApi.Attributes.DIContainer();
            // Called from the test assembly, so it scans the assembly that holds MemRepo.
            current.LoadBindingsFromCurrentAssembly();
            Assert.IsType<MemRepo>(current.Get<IRepo>("mem"));

            var all = new DIApi.Attributes.DIContainer();
            all.LoadBindingsFromAllAvailableAssemblies();
            Assert.IsType<MemRepo>(all.Get<IRepo>("mem"));
        }
    }

    public class XmlContainerTests
    {
        /// <summary>
        /// Writes the XML to a new temporary file and returns its path, which the XML container's
        /// constructor reads.
        /// </summary>
        private static string Write(string xml)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public void Reads_bindings_and_instantiation_rules_from_a_file()
        {
            var container = new DIApi.Xml.DIContainer(Write(
                @"<Container>
                    <Bindings>
                      <Binding type=""Tests.DI.ILog"" bindTo=""Tests.DI.ConsoleLog""/>
                      <Binding type=""Tests.DI.ILog"" bindTo=""Tests.DI.FileLog"" name=""file"" scope=""Transient""/>
                    </Bindings>
                    <Instantiations>
                      <Instantiation type=""Tests.DI.Consumer"">
                        <Constructor><Param name=""log"" binding=""file""/></Constructor>
                      </Instantiation>
                      <Instantiation type=""Tests.DI.Svc"">
                        <Properties><Property name=""Second"" binding=""file""/></Properties>
                      </Instantiation>
                    </Instantiations>
                  </Container>"));

            // Without a scope attribute a binding is a singleton.
            Assert.Same(container.Get<ILog>(), container.Get<ILog>());
            // The transient binding gives a new FileLog each time.
            Assert.NotSame(container.Get<ILog>("file"), container.Get<ILog>("file"));
            Assert.Equal(2, container.GetAll<ILog>().Count());

            // The Param element names only log, so Consumer(ILog) is the constructor used and Svc
            // stays null; log comes from the file binding.
            var consumer = container.Get<Consumer>();
            Assert.IsType<FileLog>(consumer.Log);
            Assert.Null(consumer.Svc);

            var svc = container.Get<Svc>();
            Assert.Null(svc.First);
            Assert.IsType<FileLog>(svc.Second);
        }

        /// <summary>
        /// Each row is a configuration and the exact message its construction must fail with: a
        /// misspelled element, an unknown type name, a Binding without its type attribute, a
        /// parameter list that no Consumer constructor matches, and a Property without a name.
        /// </summary>
        [Theory]
        [InlineData("<Container><Bindingz/></Container>", "Invalid xml element name in configuration: \"Bindingz\"")]
        [InlineData("<Container><Bindings><Binding type=\"Tests.DI.Nothing\" bindTo=\"Tests.DI.FileLog\"/></Bindings></Container>", "Configuration error: No type with name Tests.DI.Nothing could be found.")]
        [InlineData("<Container><Bindings><Binding bindTo=\"Tests.DI.FileLog\"/></Bindings></Container>", "Configuration error: type attribute is empty")]
        [InlineData("<Container><Instantiations><Instantiation type=\"Tests.DI.Consumer\"><Constructor><Param name=\"svc\"/></Constructor></Instantiation></Instantiations></Container>", "Configuration error: Constructor that has been configured for Type Tests.DI.Consumer was not found.")]
        [InlineData("<Container><Instantiations><Instantiation type=\"Tests.DI.Svc\"><Properties><Property binding=\"file\"/></Properties></Instantiation></Instantiations></Container>", "Configuration error: name attribute missing in property configuration.")]
        public void A_faulty_configuration_is_refused_with_its_message(string xml, string message)
        {
            var ex = Assert.Throws<DIApi.Xml.ContainerConfigurationException>(() => new DIApi.Xml.DIContainer(Write(xml)));
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void A_type_from_a_loaded_assembly_outside_the_program_folder_is_found_after_a_miss()
        {
            // The lookup that misses runs first. The second container must still resolve XNode and
            // XComment from System.Xml.Linq, so a miss has to leave type lookup working for later
            // names.
            Assert.Throws<DIApi.Xml.ContainerConfigurationException>(() => new DIApi.Xml.DIContainer(Write(
                "<Container><Bindings><Binding type=\"Tests.DI.Nothing\" bindTo=\"Tests.DI.FileLog\"/></Bindings></Container>")));
            Assert.NotNull(new DIApi.Xml.DIContainer(Write(
                "<Container><Bindings><Binding type=\"System.Xml.Linq.XNode\" bindTo=\"System.Xml.Linq.XComment\"/></Bindings></Container>")));
        }
    }
}
