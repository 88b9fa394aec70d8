/*
 * Exercises ApiEvaluator end to end: each test records API usages (instantiations, calls, field
 * and property access, config strings, XML, fluent chains, lookups) on a fresh evaluator, prints
 * it with console output captured, and compares the printed rows with expected cost figures. The
 * sample types Shape, Step1/Step2 and the IBag family have known member counts, overloads, name
 * prefixes and extension methods, so each search figure can be predicted. Line and Note rebuild
 * rows in the evaluator's own console format, so expected rows match its column layout exactly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ApiConceptsFramework;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.FluentApi;
using Xunit;

namespace Tests.Api
{
    /// <summary>
    /// Empty interface, used only as the target of the interface-implementation test.
    /// </summary>
    public interface IShape { }

    // Instance members for the cost figures: Size, Name, Item, Add, Add, AddAll, Area, Paint
    // (8 members, 7 distinct names); static members: Total, Default, Create (3).
    public class Shape
    {
        public static int Total;
        public int Size;

        public Shape() { }
        public Shape(int size) { Size = size; }

        public string Name { get; set; }
        public static string Default { get; set; }
        public int this[int index] { get { return index; } }

        public void Add(int amount) { }
        public void Add(int amount, int times) { }
        public void AddAll() { }
        public int Area() { return Size; }
        public static Shape Create() { return new Shape(); }
        public virtual void Paint(int x, int y, int width, int height, int color) { }
    }

    /// <summary>
    /// Two classes whose methods return each other, so a chain of Next and Back changes class at
    /// every call.
    /// </summary>
    public class Step1 { public Step2 Next() { return new Step2(); } }
    public class Step2 { public Step1 Back() { return new Step1(); } }

    /// <summary>
    /// A generic interface, a struct implementing it and an extension in Tests.Api give member
    /// counts that depend on extension visibility and on members a struct inherits.
    /// </summary>
    public interface IBag<T> { int Count(); }
    public struct Bag : IBag<int> { public int Count() { return 0; } }
    public static class BagExtensions { public static bool IsEmpty<T>(this IBag<T> bag) { return bag.Count() == 0; } }

    public class ApiEvaluatorTests
    {
        /// <summary>
        /// Expected NumberOfMembers figures, printed as a count over 18: InstanceMembers is 7/18
        /// for Shape's seven distinct instance names, and StaticMembers goes with accesses to
        /// Shape's static members. A search cost adds the figure to a base of 10, e.g. 10 + 7/18
        /// for Shape.Area().
        /// </summary>
        private const float InstanceMembers = 7 / 18f, StaticMembers = 2 / 18f;

        /// <summary>
        /// Each test builds its own evaluator over the assembly holding these test types, with
        /// Tests.Api in scope, so no recording leaks from one test into another.
        /// </summary>
        private static ApiEvaluator NewEvaluator()
        {
            var evaluator = new ApiEvaluator(typeof(Shape).Assembly);
            evaluator.SetUsings("Tests.Api");
            evaluator.SetAssemblyRefs(typeof(Shape).Assembly);
            return evaluator;
        }

        /// <summary>
        /// Runs either the cost table or the per-concept details with Console.Out swapped for a
        /// StringWriter, restoring the previous writer even if printing throws. Culture is set to
        /// en-US first so numbers print with a decimal point; carriage returns are dropped before
        /// splitting, so a final newline yields a trailing empty string, as the first test's
        /// expected array shows.
        /// </summary>
        private static string[] Print(ApiEvaluator evaluator, bool details = false)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            CultureInfo.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            try
            {
                if (details) evaluator.PrintConceptEvaluationDetails();
                else evaluator.EvaluateAndPrintToConsole();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString().Replace("\r", "").Split('\n');
        }

        /// <summary>
        /// Formats one expected row with the console line format in en-US, so float arguments
        /// render exactly as the evaluator prints them; an empty string leaves a column blank.
        /// </summary>
        private static string Line(object search, object usage, object sum, string concept, object usages, object previous, string description)
        {
            return string.Format(CultureInfo.CreateSpecificCulture("en-US"), EvaluatorOutputFormat.Console.GetLineFormat(), search, usage, sum, concept, usages, previous, description);
        }

        /// <summary>
        /// A row with only the description column filled, the shape of the notes and hints printed
        /// under a concept.
        /// </summary>
        private static string Note(string text)
        {
            return Line("", "", "", "", "", "", text);
        }

        /// <summary>
        /// Compares the whole console table for one recording: ClassUsage comes first, and the
        /// Total line sums every Cost Sum column.
        /// </summary>
        [Fact]
        public void Records_instantiation_and_method_calls_and_prints_the_cost_table()
        {
            var evaluator = NewEvaluator();
            evaluator.Instantiation(() => new Shape(5));
            evaluator.MethodCall<Shape>(s => s.Add(1, 2));
            evaluator.MethodCall<Shape>(s => s.Add(3, 4));
            // previousUsages: 1 shrinks the search cost to (10 + 7/18) × (1 − 1/1.25), a fifth of
            // it, the same curve that turns 10 into 2 in the learning-effect test; with the return
            // value unused, usage is 4 against 13 for the next call.
            evaluator.MethodCall<Shape>(s => s.Area(), previousUsages: 1, returnParameterIsUsed: false);
            evaluator.MethodCall<Shape>(s => s.Area());
            // Paint has five parameters, which brings the parameter-count note under its row.
            evaluator.MemberImplementation<Shape>(s => s.Paint(0, 0, 0, 0, 0));

            // Add(Int32,Int32) is the second of Shape's two Add overloads and searches 1 more than
            // Add(Int32) does in the lookup test.
            var addSearch = 10 + InstanceMembers + 1;
            var areaSearch = (10 + InstanceMembers) * (1 - 1 / 1.25f);
            Assert.Equal(new[]
            {
                "Evaluation details: (6 low-level concepts, 0 high-level concepts)",
                string.Format(EvaluatorOutputFormat.Console.GetTitleFormat(), "Cost S", "Cost U", "Cost Sum", "Concept", "Usages", "Prev Usages", "Description"),
                Line(30f, 21f, 51f, "ClassUsage", 1, 0, "Shape"),
                Line(1f, 6.5f, 7.5f, "Instantiation", 1, 0, "new Shape(Int32)"),
                // Two usages: search is learnt at once, usage is reduced by the Usage curve.
                Line(addSearch, 17.5f, addSearch + 17.5f, "MethodCall", 2, 0, "Shape.Add(Int32,Int32)"),
                Line(areaSearch, 4f, areaSearch + 4f, "MethodCall", 1, 1, "Shape.Area() (return value not used)"),
                Line(10 + InstanceMembers, 13f, 23 + InstanceMembers, "MethodCall", 1, 0, "Shape.Area()"),
                Line(10f, 42.5f, 52.5f, "MemberImplementation", 1, 0, "Shape.Paint(Int32,Int32,Int32,Int32,Int32)"),
                Note("Member has a high number of 5 parameters. Consider reducing parameters by e.g. providing an overload or merging multiple parameters into one."),
                string.Format(CultureInfo.CreateSpecificCulture("en-US"), "Total -> {0:0.0}", 51 + 7.5f + addSearch + 17.5f + areaSearch + 4 + 23 + InstanceMembers + 52.5f),
                "Total number of independent actions (concepts*usages): 6",
                ""
            }, Print(evaluator));
        }

        [Fact]
        public void Records_field_and_property_access_in_every_form()
        {
            var evaluator = NewEvaluator();
            evaluator.FieldAccess<Shape, int>(s => s.Size);
            evaluator.FieldAccess(() => Shape.Total);
            // The expression and the string name record the same property, so Shape.Name shows 2
            // usages with usage cost 9.8 instead of 7.
            evaluator.PropertyAccess<Shape, string>(s => s.Name);
            evaluator.PropertyAccess<Shape>("Name");
            evaluator.PropertyAccess(() => Shape.Default);
            evaluator.PropertyAccess<Shape, int>(s => s[1]);

            var lines = Print(evaluator);
            // Properties and the indexer are reported under the FieldAccess concept too; the
            // static ones carry the static member figure instead of the instance one.
            Assert.Contains(Line(10 + InstanceMembers, 7f, 17 + InstanceMembers, "FieldAccess", 1, 0, "Shape.Size"), lines);
            Assert.Contains(Line(10 + StaticMembers, 7f, 17 + StaticMembers, "FieldAccess", 1, 0, "Shape.Total"), lines);
            Assert.Contains(Line(10 + InstanceMembers, 9.8f, 19.8f + InstanceMembers, "FieldAccess", 2, 0, "Shape.Name"), lines);
            Assert.Contains(Line(10 + StaticMembers, 7f, 17 + StaticMembers, "FieldAccess", 1, 0, "Shape.Default"), lines);
            Assert.Contains(Line(10 + InstanceMembers, 7f, 17 + InstanceMembers, "FieldAccess", 1, 0, "Shape.Item (indexer property)"), lines);
            // Only the static accesses name the class.
            Assert.Contains(Line(30f, 29.4f, 59.4f, "ClassUsage", 2, 0, "Shape"), lines);
            Assert.Contains("Evaluation details: (6 low-level concepts, 0 high-level concepts)", lines);
        }

        [Fact]
        public void Records_interface_implementation_inheritance_and_refuses_wrong_expressions()
        {
            var evaluator = NewEvaluator();
            // Recording the interface adds both a ClassUsage row for IShape and an
            // InterfaceImplementation row with no search cost.
            evaluator.InterfaceImplementation<IShape>();
            evaluator.Inheritance<Shape>(() => new Shape());

            var lines = Print(evaluator);
            Assert.Contains(Line(30f, 21f, 51f, "ClassUsage", 1, 0, "IShape"), lines);
            Assert.Contains(Line(0f, 12f, 12f, "InterfaceImplementation", 1, 0, "IShape"), lines);
            Assert.Contains(Line(0f, 12f, 12f, "Inheritance", 1, 0, "new Shape()"), lines);

            // Wrong expressions are refused as they are recorded: the interface check throws
            // ArgumentException, the expression checks throw plain Exception; e.g. a static
            // factory call is not a constructor, and Name, being a property, is not a field.
            Assert.Equal("Shape is not an interface.", Assert.Throws<ArgumentException>(() => evaluator.InterfaceImplementation<Shape>()).Message);
            Assert.Equal("Expression is not a constructor", Assert.Throws<Exception>(() => evaluator.Instantiation(() => Shape.Create())).Message);
            Assert.Equal("Expression is not a method call", Assert.Throws<Exception>(() => evaluator.MethodCall<Shape>(s => new Shape())).Message);
            Assert.Equal("Expression is not a field access", Assert.Throws<Exception>(() => evaluator.FieldAccess<Shape, string>(s => s.Name)).Message);
            Assert.Equal("Expression is not a property access", Assert.Throws<Exception>(() => evaluator.PropertyAccess<Shape, int>(s => s.Size)).Message);
        }

        /// <summary>
        /// Renders one MemberImplementation in LaTeX and in wiki table syntax; each case gives the
        /// title row, the concept row and the closing overall row.
        /// </summary>
        [Theory]
        [InlineData(EvaluatorOutputFormat.LatexTable,
            "Cost S & Cost U & Cost Sum & Concept & Usages & Prev Usages & Description\\\\",
            "10.0 & 7.5 & 17.5 & MemberImplementation & 1 & 0 & Shape.Add(Int32)\\\\",
            "\\hline\\noalign{\\smallskip}\n &  & \\textbf{17.5} & \\textbf{Overall}\\\\")]
        [InlineData(EvaluatorOutputFormat.CodeplexWiki,
            "|| Cost S || Cost U || Cost Sum || Concept || Usages || Prev Usages || Description ||",
            "| 10.0 | 7.5 | 17.5 | MemberImplementation | 1 | 0 | Shape.Add(Int32) |",
            "||  ||  || 17.5 || Overall || || || ||")]
        public void Prints_each_output_format(EvaluatorOutputFormat format, string title, string line, string result)
        {
            var evaluator = NewEvaluator();
            evaluator.OutputFormat = format;
            evaluator.MemberImplementation<Shape>(s => s.Add(1));

            // Joining with newlines and wrapping the expected text in them requires the three rows
            // to be adjacent whole lines.
            Assert.Contains("\n" + title + "\n" + line + "\n" + result + "\n", string.Join("\n", Print(evaluator)));
        }

        /// <summary>
        /// The details printout lists search and usage properties per concept; for AddAll,
        /// NumberOfMembers equals InstanceMembers under the evaluator's default IDE.
        /// </summary>
        [Fact]
        public void Prints_each_property_figure_with_the_evaluators_IDE()
        {
            var evaluator = NewEvaluator();
            evaluator.MethodCall<Shape>(s => s.AddAll());
            evaluator.MethodCall<DIApi.Methods.DIContainer>(c => c.Get<Tests.DI.ILog>());
            evaluator.MethodCall<DIApi.Methods.DIContainer>(c => c.Get<Tests.DI.ILog>("name"));

            var details = string.Join("\n", Print(evaluator, details: true));
            Assert.Contains(string.Join("\n",
                "MethodCall:  Shape.AddAll()",
                "Search Properties:",
                "  NumberOfMembers=" + InstanceMembers.ToString(CultureInfo.InvariantCulture),
                // Add comes before AddAll among the distinct names with the prefix "Add".
                "  NumberOfMembersWithSamePrefix=0.5",
                "  NumberOfOverloads=0",
                "Usage Properties:",
                "  NumberOfParameters=0",
                "  UsageOfReturnParameter=0"), details);
            // A generic method's position among its overloads: Get<T>() first, Get<T>(string) second.
            Assert.Contains("DIContainer.Get<>()\nSearch Properties:\n  NumberOfMembers=" + (4 / 18f).ToString(CultureInfo.InvariantCulture) + "\n  NumberOfMembersWithSamePrefix=0\n  NumberOfOverloads=0\n", details);
            Assert.Contains("DIContainer.Get<>(String)\nSearch Properties:\n  NumberOfMembers=" + (4 / 18f).ToString(CultureInfo.InvariantCulture) + "\n  NumberOfMembersWithSamePrefix=0\n  NumberOfOverloads=1\n", details);

            // With no IDE named, members count once per distinct name.
            evaluator.IDE = IDE.Unknown;
            // The same recordings are printed again after the IDE change, and some property line
            // must now read 6/18.
            Assert.Contains("  NumberOfMembers=" + (6 / 18f).ToString(CultureInfo.InvariantCulture), Print(evaluator, details: true));
        }

        /// <summary>
        /// Member counts depend on which extension methods are visible: IsEmpty comes from
        /// Tests.Api through the usings, IsFull from the global namespace.
        /// </summary>
        [Fact]
        public void Extension_methods_count_as_members_where_their_namespace_is_in_scope()
        {
            var evaluator = NewEvaluator();
            evaluator.MethodCall<IBag<int>>(b => b.Count());
            evaluator.MethodCall<Bag>(b => b.Count());
            var outside = NewEvaluator();
            // SetUsings with no namespaces leaves Tests.Api out of scope for this evaluator, and
            // Sack itself lives in Tests.ApiBags.
            outside.SetUsings();
            outside.MethodCall<Tests.ApiBags.Sack>(s => s.Count());

            var details = string.Join("\n", Print(evaluator, details: true).Concat(Print(outside, details: true)));
            // Count, IsEmpty and the global IsFull; a struct also has ValueType's Equals, GetHashCode and ToString.
            Assert.Contains("IBag<>.Count()\nSearch Properties:\n  NumberOfMembers=" + (2 / 18f).ToString(CultureInfo.InvariantCulture) + "\n", details);
            Assert.Contains("Bag.Count()\nSearch Properties:\n  NumberOfMembers=" + (5 / 18f).ToString(CultureInfo.InvariantCulture) + "\n", details);
            // Tests.Api is in scope through the usings only, not as a prefix of Tests.ApiBags.
            Assert.Contains("Sack.Count()\nSearch Properties:\n  NumberOfMembers=" + (1 / 18f).ToString(CultureInfo.InvariantCulture) + "\n", details);
        }

        /// <summary>
        /// Usage curve: a first usage with no previous usages costs the full 10, one previous usage
        /// lowers it to 8 and five to 6; usage number 2 costs 4, and three usages sum to 18. The
        /// search curve drops 10 to 2 after one previous usage and to 0 after two. A usage number
        /// of 0 is refused.
        /// </summary>
        [Fact]
        public void Learning_effect_lowers_cost_along_its_curves_and_refuses_usage_below_one()
        {
            Assert.Equal(10f, LearningEffect.Usage.CalculateComplexity(10, 1, 0), 4);
            Assert.Equal(8f, LearningEffect.Usage.CalculateComplexity(10, 1, 1), 4);
            Assert.Equal(6f, LearningEffect.Usage.CalculateComplexity(10, 1, 5), 4);
            Assert.Equal(4f, LearningEffect.Usage.CalculateComplexity(10, 2, 0), 4);
            Assert.Equal(18f, LearningEffect.Usage.CalculateComplexityForMultipleUsages(10, 3, 0), 4);
            Assert.Equal(2f, LearningEffect.Search.CalculateComplexity(10, 1, 1), 4);
            Assert.Equal(0f, LearningEffect.Search.CalculateComplexity(10, 1, 2), 4);
            Assert.Throws<ArgumentException>(() => LearningEffect.Usage.CalculateComplexity(10, 0, 0));
        }

        /// <summary>
        /// The string holds three elements, a=1, b=2 and c=3; Skip(3) passes the header rows,
        /// leaving the concept row, the Total and the action count, with Usages and Prev Usages
        /// printed as "1" and "".
        /// </summary>
        [Fact]
        public void Config_strings_cost_per_element()
        {
            var evaluator = NewEvaluator();
            evaluator.ConfigString("a=1;b=2,c=3;");

            Assert.Equal(new[]
            {
                Line(27f, 27f, 54f, "ConfigString", "1", "", "Config string: a=1;b=2,c=3; (1 usages)"),
                "Total -> 54.0",
                "Total number of independent actions (concepts*usages): 1",
            }, Print(evaluator).Skip(3).Take(3));
        }

        [Fact]
        public void Xml_configuration_costs_per_element_and_attribute()
        {
            var evaluator = NewEvaluator();
            evaluator.XmlConfigurationFile("container.xml", false);
            // The lookup flag sits on the element, and XmlAttribute attaches type to that element,
            // as the description <LongElementName type /> shows.
            evaluator.XmlElement("LongElementName", needsLookupOfExternalInformation: true).XmlAttribute("type");

            var lines = Print(evaluator);
            // Without a schema, search is 21 = 1.5 × 14 and usage 36.5 = 1.5 × 19 + 8, which fits
            // the schema case's 27 = 19 + 8 with one lookup costing 8 as in the lookups test; the
            // Xml header row adds 15 to each total. Only the schema-less file gets the
            // auto-completion hint and the long-name note.
            Assert.Equal(new[]
            {
                Line("", "", 15f, "", "", "", "Xml"),
                Note("  XML doesn't have very good usability and should only be used when it is necessary to change the configuration without recompiling. Otherwise consider e.g. using annotations or a fluent interface instead."),
                Note("  Consider making a schema available to enable auto completion in the XML."),
                // No schema: 1.5 times the element's and attribute's costs, plus one external lookup.
                Line(21f, 36.5f, 57.5f, "Xml", "1", "", "XML element: <LongElementName type />"),
                Note("  The name LongElementName is rather long, especially when there is no auto completion available - consider making it shorter."),
                "Total -> 72.5",
            }, lines.Skip(2).Take(6));

            var withSchema = NewEvaluator();
            withSchema.XmlConfigurationFile("container.xml", true);
            withSchema.XmlElement("LongElementName").XmlAttribute("type", needsLookupOfExternalInformation: true);
            Assert.Equal(new[]
            {
                Line("", "", 15f, "", "", "", "Xml"),
                Note("  XML doesn't have very good usability and should only be used when it is necessary to change the configuration without recompiling. Otherwise consider e.g. using annotations or a fluent interface instead."),
                Line(14f, 27f, 41f, "Xml", "1", "", "XML element: <LongElementName type />"),
                "Total -> 56.0",
            }, Print(withSchema).Skip(2).Take(4));
        }

        [Fact]
        public void Fluent_method_chains_cost_past_two_class_changes_and_refuse_void_methods()
        {
            var evaluator = NewEvaluator();
            evaluator.MethodCall<Step1>(s => s.Next());
            // The three-call chain adds no row of its own; only the four-call chain gets a Complex
            // Method chain row.
            evaluator.FluentMethodChain<Step1>(s => s.Next().Back().Next());
            evaluator.FluentMethodChain<Step1>(s => s.Next().Back().Next().Back());

            var lines = Print(evaluator);
            Assert.Contains(Note("FluentInterface: 0 / 3 (less relevance of return parameter, increased complexity of first usage)"), lines);
            Assert.Equal(new[]
            {
                Line("", "", 0f, "", "", "", "FluentInterface"),
                Line(0f, 10f, 10f, "FluentInterface", "", "", "Complex Method chain: Next.Back.Next.Back (3 class changes, 1 usages, 0 prev)"),
                // Next: 10 to search, 13 to use (its return value) and 3 as a fluent method, plus the chain.
                "Total -> 36.0",
            }, lines.Skip(4).Take(3));

            var refused = NewEvaluator();
            refused.MethodCall<Shape>(s => s.Add(1));
            // Recording a fluent chain of a void method succeeds; the refusal comes only when the
            // evaluator evaluates.
            refused.FluentMethodChain<Shape>(s => s.Add(1));
            Assert.EndsWith("has no return parameter, so it cannot be a fluent method!", Assert.Throws<Exception>(() => refused.EvaluateAndPrintToConsole()).Message);
        }

        /// <summary>
        /// Switching between 3 implementation classes costs 25 while the instantiated class is new
        /// and 10 once a previous usage is declared; a single class adds no ClassSwitches row.
        /// </summary>
        [Fact]
        public void Implementation_classes_cost_per_switch_more_with_new_concepts()
        {
            var evaluator = NewEvaluator();
            evaluator.Instantiation(() => new Shape());
            evaluator.NumberOfImplementationClasses(3);
            Assert.Contains(Line("", "", 25f, "", "", "", "ClassSwitches: Complexity for switching between 3 implementation classes (100% new concepts)"), Print(evaluator));

            var known = NewEvaluator();
            known.Instantiation(() => new Shape(), previousUsages: 1);
            known.NumberOfImplementationClasses(3);
            Assert.Contains(Line("", "", 10f, "", "", "", "ClassSwitches: Complexity for switching between 3 implementation classes (0% new concepts)"), Print(known));

            var single = NewEvaluator();
            single.NumberOfImplementationClasses(1);
            Assert.DoesNotContain(Print(single), l => l.Contains("ClassSwitches"));
        }

        [Fact]
        public void Information_lookups_add_to_the_concept_that_requires_them()
        {
            var evaluator = NewEvaluator();
            // RequiresInformationLookups chains on the recorded call; two lookups show 16 in the
            // note against 8 for one, and a summary warning row appears once any concept needs a
            // lookup.
            evaluator.MethodCall<Shape>(s => s.Add(1)).RequiresInformationLookups(2);
            evaluator.MethodCall<Shape>(s => s.Area()).RequiresInformationLookup();

            var lines = Print(evaluator);
            var addSearch = 10 + InstanceMembers;
            Assert.Contains(Line(addSearch, 23.5f, addSearch + 23.5f, "MethodCall", 1, 0, "Shape.Add(Int32)"), lines);
            Assert.Contains(Note("InformationLookup: 0 / 16 (lookup of external information (2 lookups))"), lines);
            Assert.Contains(Note("InformationLookup: 0 / 8 (lookup of external information (1 lookups))"), lines);
            Assert.Contains(Line("", "", 0f, "", "", "", "InformationLookup: Some concepts require lookup of external information - this should be prevented where possible."), lines);
        }

        [Fact]
        public void Static_methods_returning_api_types_are_found_as_factories()
        {
            var evaluator = NewEvaluator();
            // Shape.Create returns Shape, a type of the evaluated assembly, so it gets a Factory
            // note; Math.Abs is recorded as a call too, and Assert.Single checks it adds no second
            // note.
            evaluator.MethodCall(() => Shape.Create());
            evaluator.MethodCall(() => Math.Abs(1));

            var lines = Print(evaluator);
            Assert.Contains(Line(10 + StaticMembers, 13f, 23 + StaticMembers, "MethodCall", 1, 0, "Shape.Create()"), lines);
            Assert.Single(lines, Note("Factory: 0 / 0 (Factory Method)"));
            Assert.Contains(Line("", "", 0f, "", "", "", "Factory"), lines);
            Assert.Contains(Note("  Use the factory pattern only when there are many instantiation options, otherwise normal instantiation should be preferred!"), lines);
        }
    }
}

namespace Tests.ApiBags
{
    /// <summary>
    /// Sack implements IBag&lt;int&gt; outside Tests.Api, so IsEmpty counts for it only when
    /// Tests.Api is among the usings.
    /// </summary>
    public class Sack : Tests.Api.IBag<int> { public int Count() { return 0; } }
}

/// <summary>
/// An extension in the global namespace, outside every using, which the extension-method test
/// counts among IBag's members.
/// </summary>
public static class GlobalBagExtensions
{
    public static bool IsFull<T>(this Tests.Api.IBag<T> bag) { return false; }
}
