/*
 * Builds an in-memory list of API usage records (concept plus target type or member plus usage
 * counts) through fluent registration methods, then scores them and prints a console report. Each
 * registration method builds a ConceptInstance whose target captures the current usings and
 * referenced-assembly lists, often records an implied class usage first, and merges the record
 * into the shared list through AddOrUpdate. EvaluateAndPrintToConsole first runs every high-level
 * concept over the collected records, which refills each record's HcData, then prints per-record
 * costs, high-level results and a grand total. Set usings and assembly references before
 * registering concepts, because targets keep the list they saw when they were created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework.FluentApi
{
    public class ApiEvaluator
    {
        /// <summary>
        /// Assemblies under evaluation; they are handed to every high-level concept during
        /// evaluation and do not change after construction.
        /// </summary>
        private readonly List<Assembly> _apiAssemblies;
        /// <summary>
        /// Stays null until SetUsings is called, so targets created earlier carry a null usings
        /// list.
        /// </summary>
        private List<string> _usings;
        /// <summary>
        /// Starts as the API assemblies themselves. SetAssemblyRefs replaces the list object rather
        /// than editing it, so targets created before that call keep the old list.
        /// </summary>
        private List<Assembly> _referencedAssemblies;
        public IDE IDE { get; set; }
        public EvaluatorOutputFormat OutputFormat { get; set; }

        /// <summary>
        /// Deduplicated low-level records in registration order. Implied class usages are added
        /// before the concept that implies them.
        /// </summary>
        private readonly List<ConceptInstance> _data = new List<ConceptInstance>();
        public IEnumerable<ConceptInstance> Data { get { return _data; } }
        /// <summary>
        /// At most one input object per type added by GetOrCreateHcInputData, looked up again when
        /// high-level concepts run.
        /// </summary>
        private readonly List<IHcEvaluationInput> _hcInputData = new List<IHcEvaluationInput>();

        public ApiEvaluator(params Assembly[] apiAssemblies)
        {
            _apiAssemblies = new List<Assembly>(apiAssemblies);
            _referencedAssemblies = new List<Assembly>(apiAssemblies);
            // Default IDE assumption passed to every complexity calculation unless a caller
            // changes it.
            IDE = IDE.VisualStudioOrSimilar;
        }

        public void SetAssemblyRefs(params Assembly[] assemblies)
        {
            _referencedAssemblies = new List<Assembly>(assemblies);
        }

        public void SetUsings(params string[] usings)
        {
            _usings = new List<string>(usings);
        }

        /// <summary>
        /// Merges a record into the list, keyed on concept, target type, target member and whether
        /// the returned value is used. Usings and assemblies are not part of the key. On a match,
        /// usage counts add up and PreviousUsages keeps the larger value. For example, an existing
        /// 2 usages with 1 previous usage plus a new 3 with 0 previous gives 5 usages with 1
        /// previous. On a match the passed instance is not stored, so later changes to it do not
        /// reach the list.
        /// </summary>
        private void AddOrUpdate(ConceptInstance data)
        {
            var existing = _data.FirstOrDefault(d =>
                d.Concept == data.Concept
                && d.Target.Type == data.Target.Type
                && d.Target.Member == data.Target.Member
                && d.Target.ReturnedValueIsUsed == data.Target.ReturnedValueIsUsed);
            if (existing == null)
                _data.Add(data);
            else
            {
                existing.NumberOfUsages += data.NumberOfUsages;
                if (existing.PreviousUsages < data.PreviousUsages)
                    existing.PreviousUsages = data.PreviousUsages;
            }
        }

        internal Tuple<ApiEvaluator, ConceptInstance> ClassUsage(Type type, int numberOfUsages = 1, int previousUsages = 0)
        {
            var c = new ConceptInstance
            {
                Concept = Concepts.ClassUsage,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = type,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            AddOrUpdate(c);
            // The tuple returns the freshly built instance even when AddOrUpdate merged it into an
            // existing entry.
            return Tuple.Create(this, c);
        }

        public Tuple<ApiEvaluator, ConceptInstance> Instantiation<T>(System.Linq.Expressions.Expression<Func<T>> instantiationExpr, int numberOfUsages = 1, int previousUsages = 0)
        {
            var c = new ConceptInstance
            {
                Concept = Concepts.Instantiation,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof(T),
                        Member = instantiationExpr.GetConstructorInfo(),
                        ReturnedValueIsUsed = true,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            
            // The implied class usage takes the same counts as the instantiation and is added
            // before it, so it sorts ahead of it in the report.
            ClassUsage(typeof(T), numberOfUsages, previousUsages);

            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        /// <summary>
        /// Registers a call made through an instance or type of T. The member comes from the lambda
        /// body, and Type is T rather than the method's declaring type.
        /// </summary>
        public Tuple<ApiEvaluator, ConceptInstance> MethodCall<T>(System.Linq.Expressions.Expression<Action<T>> methodCallExpr, int numberOfUsages = 1, int previousUsages = 0, bool returnParameterIsUsed = true)
        {
            var memberInfo = methodCallExpr.GetMethodInfo();
            var c = new ConceptInstance
            {
                Concept = Concepts.MethodCall,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof(T),
                        Member = memberInfo,
                        ReturnedValueIsUsed = returnParameterIsUsed,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            // Only static, non-extension calls name the class in source, so only they add a class
            // usage. That class usage always counts 1 usage with no previous usages, whatever
            // numberOfUsages is. Registering 3 static calls adds 3 MethodCall usages but just 1
            // ClassUsage.
            if (memberInfo.IsStatic && !memberInfo.IsExtensionMethod())
                ClassUsage(typeof(T));
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        /// <summary>
        /// Overload for calls written without a receiver lambda parameter, such as static calls,
        /// where the target type is taken from the method's declaring type.
        /// </summary>
        public Tuple<ApiEvaluator, ConceptInstance> MethodCall(System.Linq.Expressions.Expression<Action> methodCallExpr, int numberOfUsages = 1, int previousUsages = 0, bool returnParameterIsUsed = true)
        {
            var memberInfo = methodCallExpr.GetMethodInfo();
            var c = new ConceptInstance
            {
                Concept = Concepts.MethodCall,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = memberInfo.DeclaringType,
                        Member = memberInfo,
                        ReturnedValueIsUsed = returnParameterIsUsed,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            if (memberInfo.IsStatic && !memberInfo.IsExtensionMethod())
                ClassUsage(memberInfo.DeclaringType);
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        public Tuple<ApiEvaluator, ConceptInstance> FieldAccess<T, TField>(System.Linq.Expressions.Expression<Func<T, TField>> fieldAccessExpr, int numberOfUsages = 1, int previousUsages = 0)
        {
            var memberInfo = fieldAccessExpr.GetFieldInfo();
            var c = new ConceptInstance
            {
                Concept = Concepts.FieldAccess,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof (T),
                        Member = memberInfo,
                        ReturnedValueIsUsed = true,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            // A static field is reached through its class name, so a single class usage is
            // recorded alongside it.
            if (memberInfo.IsStatic)
                ClassUsage(typeof(T));
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        /// <summary>
        /// Parameterless-lambda overload: the target type is the field's declaring type, not a type
        /// argument.
        /// </summary>
        public Tuple<ApiEvaluator, ConceptInstance> FieldAccess<TField>(System.Linq.Expressions.Expression<Func<TField>> fieldAccessExpr, int numberOfUsages = 1, int previousUsages = 0)
        {
            var memberInfo = fieldAccessExpr.GetFieldInfo();
            var c = new ConceptInstance
            {
                Concept = Concepts.FieldAccess,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = memberInfo.DeclaringType,
                        Member = memberInfo,
                        ReturnedValueIsUsed = true,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            if (memberInfo.IsStatic)
                ClassUsage(memberInfo.DeclaringType);
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        /// <summary>
        /// Properties are recorded under the FieldAccess concept, so they share its merge key space
        /// and its complexity properties.
        /// </summary>
        public Tuple<ApiEvaluator, ConceptInstance> PropertyAccess<T, TField>(System.Linq.Expressions.Expression<Func<T, TField>> propertyAccessExpr, int numberOfUsages = 1, int previousUsages = 0)
        {
            var memberInfo = propertyAccessExpr.GetPropertyInfo();
            var c = new ConceptInstance
            {
                Concept = Concepts.FieldAccess,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof (T),
                        Member = memberInfo,
                        ReturnedValueIsUsed = true,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            // Static-ness is read from the first accessor, non-public ones included, because
            // PropertyInfo has no IsStatic of its own.
            if (memberInfo.GetAccessors(true).First().IsStatic)
                ClassUsage(typeof(T));
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        public Tuple<ApiEvaluator, ConceptInstance> PropertyAccess<TField>(System.Linq.Expressions.Expression<Func<TField>> propertyAccessExpr, int numberOfUsages = 1, int previousUsages = 0)
        {
            var memberInfo = propertyAccessExpr.GetPropertyInfo();
            var c = new ConceptInstance
            {
                Concept = Concepts.FieldAccess,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = memberInfo.DeclaringType,
                        Member = memberInfo,
                        ReturnedValueIsUsed = true,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            if (memberInfo.GetAccessors(true).First().IsStatic)
                ClassUsage(memberInfo.DeclaringType);
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        public Tuple<ApiEvaluator, ConceptInstance> PropertyAccess<T>(string propertyName, int numberOfUsages = 1, int previousUsages = 0)
        {
            // Looks the property up by name on T. If no property matches, memberInfo is null and
            // the static check below throws.
            var memberInfo = typeof (T).GetProperty(propertyName);
            var c = new ConceptInstance
            {
                Concept = Concepts.FieldAccess,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof (T),
                        Member = memberInfo,
                        ReturnedValueIsUsed = true,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            if (memberInfo.GetAccessors(true).First().IsStatic)
                ClassUsage(typeof(T));
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        /// <summary>
        /// Only interface types are accepted. Any other T throws before anything is recorded, so
        /// the list is left unchanged.
        /// </summary>
        public Tuple<ApiEvaluator, ConceptInstance> InterfaceImplementation<T>(int numberOfUsages = 1, int previousUsages = 0)
        {
            if (!typeof(T).IsInterface)
                throw new ArgumentException(typeof(T).Name + " is not an interface.");
            // Member stays null because the whole interface is the target. ReturnedValueIsUsed
            // keeps its default, which is part of the merge key.
            var c = new ConceptInstance
            {
                Concept = Concepts.InterfaceImplementation,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof(T),
                        Member = null,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            ClassUsage(typeof(T));
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        /// <summary>
        /// The base-constructor expression is used only to capture which constructor of T the
        /// derived class chains to.
        /// </summary>
        public Tuple<ApiEvaluator, ConceptInstance> Inheritance<T>(System.Linq.Expressions.Expression<Func<T>> baseConstructorExpression, int numberOfUsages = 1, int previousUsages = 0)
        {
            
            var c = new ConceptInstance
            {
                Concept = Concepts.Inheritance,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof(T),
                        Member = baseConstructorExpression.GetConstructorInfo(),
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            // Class usage is added with default counts of 1 and 0, independent of the inheritance
            // counts.
            ClassUsage(typeof(T));
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }

        /// <summary>
        /// Unlike the other registrations, this adds no class usage. The record targets the method
        /// being implemented on T.
        /// </summary>
        public Tuple<ApiEvaluator, ConceptInstance> MemberImplementation<T>(System.Linq.Expressions.Expression<Action<T>> memberExpr, int numberOfUsages = 1, int previousUsages = 0)
        {
            var c = new ConceptInstance
            {
                Concept = Concepts.MemberImplementation,
                NumberOfUsages = numberOfUsages,
                PreviousUsages = previousUsages,
                Target =
                    new MeasurableTarget
                    {
                        Type = typeof(T),
                        Member = memberExpr.GetMethodInfo(),
                        ReturnedValueIsUsed = true,
                        CurrentUsings = _usings,
                        ReferencedAssemblies = _referencedAssemblies
                    }
            };
            AddOrUpdate(c);
            return Tuple.Create(this, c);
        }


        /// <summary>
        /// Prints every low-level record with its search, usage and summed costs, any suggestions
        /// and the high-level notes attached to it, then each high-level result and its detail
        /// rows, and finally the total cost and action count.
        /// </summary>
        public void EvaluateAndPrintToConsole()
        {
            // Forces the en-US culture on the calling thread so numbers in the output use fixed
            // formatting. The change remains in effect on that thread after the method returns.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            // This must run before the record loop, because it clears and refills the HcData of
            // each record that the loop prints.
            var hcDataList = ClearHcDataAndEvaluateHcs();
            // Counts detail rows across high-level results; results without ComplexityData
            // contribute nothing.
            var hcCount = hcDataList.Where(pd => pd.ComplexityData != null).Sum(pd => pd.ComplexityData.Count);
            Console.WriteLine("Evaluation details: (" + _data.Count + " low-level concepts, " + hcCount + " high-level concepts)");
            var titleFormat = EvaluatorOutputFormatStrings.GetTitleFormat(OutputFormat);
            // The header has seven columns, matching the seven arguments of every line written
            // with lineFormat below. Blank strings fill unused columns.
            Console.WriteLine(titleFormat, "Cost S", "Cost U", "Cost Sum", "Concept", "Usages", "Prev Usages", "Description");
            var lineFormat = EvaluatorOutputFormatStrings.GetLineFormat(OutputFormat);

            float totalCost = 0;
            foreach (var c in _data)
            {
                var searchComplexity = c.CalculateSearchComplexity(IDE);
                var usageComplexity = c.CalculateUsageComplexity(IDE);
                var sum = searchComplexity + usageComplexity;
                var suggestions = c.Concept.GetSuggestions(c.Target, IDE).ToList();
                Console.WriteLine(lineFormat, searchComplexity, usageComplexity, sum, c.Concept.GetType().Name, c.NumberOfUsages, c.PreviousUsages, c.Target.ToPrintableString());
                foreach (var suggestion in suggestions)
                    Console.WriteLine(lineFormat, "", "", "", "", "", "", suggestion);
                foreach (var cd in c.HcData)
                {
                    Console.WriteLine(lineFormat, "", "", "", "", "", "", cd.HighLevelConcept.GetType().Name + ": " + cd.SearchComplexity + " / " + cd.UsageComplexity + (!string.IsNullOrEmpty(cd.Description) ? " (" + cd.Description + ")" : ""));
                    if (cd.Suggestions != null)
                        foreach (var suggestion in cd.Suggestions)
                            Console.WriteLine(lineFormat, "", "", "", "", "", "", "  " + suggestion);
                }
                // Each record contributes its search plus usage cost once. Any effect of usage
                // counts must already be inside those two calculated values.
                totalCost += sum;
            }
            foreach (var evalOutput in hcDataList)
            {
                // A high-level result's general complexity goes in the sum column and is added to
                // the total on its own, separately from its detail rows.
                Console.WriteLine(lineFormat, "", "", evalOutput.GeneralComplexity, "", "", "", evalOutput.HighLevelConcept.GetType().Name + (evalOutput.GeneralDescription != null ? ": " + evalOutput.GeneralDescription : ""));
                totalCost += evalOutput.GeneralComplexity;
                if (evalOutput.GeneralSuggestions != null)
                    foreach (var suggestion in evalOutput.GeneralSuggestions)
                        Console.WriteLine(lineFormat, "", "", "", "", "", "", "  " + suggestion);

                if (evalOutput.ComplexityData != null)
                    foreach (var cd in evalOutput.ComplexityData)
                    {
                        var sum = cd.SearchComplexity + cd.UsageComplexity;
                        Console.WriteLine(lineFormat, cd.SearchComplexity, cd.UsageComplexity, sum, cd.HighLevelConcept.GetType().Name,
                            cd.NumberOfUsages != 0 ? cd.NumberOfUsages.ToString() : "", "", cd.Description);
                        // Detail rows add their search plus usage cost to the total as well.
                        totalCost += sum;
                        if (cd.Suggestions != null)
                            foreach (var suggestion in cd.Suggestions)
                                Console.WriteLine(lineFormat, "", "", "", "", "", "", "  " + suggestion);
                    }
            }
            Console.WriteLine(EvaluatorOutputFormatStrings.GetResultFormat(OutputFormat), totalCost);
            Console.WriteLine("Total number of independent actions (concepts*usages): " + CalculateNumberOfIndependentActions(hcDataList));
        }

        /// <summary>
        /// Counts actions as summed usages of every low-level record except class usages, plus
        /// summed usages of all high-level detail rows. For example, a method call with 3 usages,
        /// its implied class usage with 1, and two detail rows with 1 usage each give 3 + 2 = 5.
        /// </summary>
        private int CalculateNumberOfIndependentActions(IEnumerable<HcEvaluationResult> hcData)
        {
            // Class usages are excluded here, so an implied class reference does not add to the
            // action count.
            var conceptsUsageCount = _data.Where(c => !(c.Concept is ApiConceptsFramework.Concepts.ClassUsage)).Sum(c => c.NumberOfUsages);
            var hcUsageCount = hcData.Where(p => p.ComplexityData != null).SelectMany(p => p.ComplexityData).Sum(cd => cd.NumberOfUsages);
            return conceptsUsageCount + hcUsageCount;
        }

        /// <summary>
        /// Runs the high-level concepts in list order. Each one receives the results produced so
        /// far, so later concepts can build on earlier ones; a null result is skipped.
        /// </summary>
        private List<HcEvaluationResult> ClearHcDataAndEvaluateHcs()
        {
            // Clearing first keeps repeated evaluations from piling up duplicate high-level notes
            // on the same records.
            _data.ForEach(c => c.HcData.Clear());
            var hcDataList = new List<HcEvaluationResult>();
            foreach (var hc in HighLevelConcepts.List)
            {
                var evalOutput = hc.Evaluate(_apiAssemblies, _data, GetHcInputData(hc), hcDataList, IDE);
                if (evalOutput != null)
                    hcDataList.Add(evalOutput);
            }
            return hcDataList;
        }

        /// <summary>
        /// Returns the first stored input that is a T, subclasses included, and otherwise creates a
        /// default T, stores it and returns it. Callers get the same instance back on later calls,
        /// so they can fill it in across several steps before evaluation.
        /// </summary>
        public T GetOrCreateHcInputData<T>() where T : class, IHcEvaluationInput, new()
        {
            var obj = _hcInputData.FirstOrDefault(p => p is T) as T;
            if (obj == null)
            {
                obj = new T();
                _hcInputData.Add(obj);
            }
            return obj;
        }

        /// <summary>
        /// Matches on the exact runtime type named by the concept, so an input of a derived type is
        /// not found here. It returns null when no input of that type was created.
        /// </summary>
        private IHcEvaluationInput GetHcInputData(IHighLevelConcept hc)
        {
            return _hcInputData.FirstOrDefault(phcd => phcd.GetType() == hc.InputDataType);
        }

        /// <summary>
        /// Lists each record's individual search and usage property values. It does not run
        /// high-level evaluation or change the thread culture, so it can be called before or after
        /// the main report.
        /// </summary>
        public void PrintConceptEvaluationDetails()
        {
            foreach (var d in _data)
            {
                Console.WriteLine();
                Console.WriteLine(d.Concept.GetType().Name + ":  " + d.Target.ToPrintableString());
                Console.WriteLine("Search Properties:");
                foreach (var searchProp in d.Concept.SearchProperties)
                    Console.WriteLine("  " + searchProp.GetType().Name + "=" + searchProp.CalculateComplexity(d.Target, IDE));
                Console.WriteLine("Usage Properties:");
                foreach (var usageProp in d.Concept.UsageProperties)
                    Console.WriteLine("  " + usageProp.GetType().Name + "=" + usageProp.CalculateComplexity(d.Target, IDE));
            }

        }

    }
}
