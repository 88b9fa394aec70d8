/*
 * Estimates the effort of writing an XML configuration: a fixed base complexity for the file plus,
 * for each configured element, a search cost and a usage cost built from constants for the element
 * and each of its attributes. When no schema is available, each element and attribute cost is
 * multiplied by 1.5 and naming suggestions are added. Learning effects then scale each item's cost
 * by its own NumberOfUsages and PreviousUsages. XmlInputData supplies the elements and the schema
 * flag, while XmlElement and XmlAttribute carry names, lookup flags and usage counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.Concepts;

namespace ApiConceptsFramework.HCs
{
	/// <summary>
	/// Class to evaluate the cognitive complexity of searching for and using a configuration element in a xml configuration file.
	/// 
	/// This evaluation is developed from cognitive walkthroughs to compare the usability of OEE frameworks.
	/// 
	/// Complexity evaluation considers:
	///   o the base complexity of searching for and using the element / attribute, 
	///     changing the evaluation for unknown / known schemas to determine the search complexity of the element
	///   o using the element and specifying configuration attributes
	///   o direct instantiation or looking up objects by ids
	///   o factory configuration of objects
	/// </summary>
	public class Xml : IHighLevelConcept
	{
		public const int XmlBaseComplexity = 15;
		public const float ElementSearchComplexity = 8;
		public const float ElementUsageComplexity = 13;
		public const float AttributeSearchComplexity = 6;
		public const float AttributeUsageComplexity = 6;
		public const float NoSchemaSearchMultiplicator = 1.5f;
		public const float NoSchemaUsageMultiplicator = 1.5f;
		public const int MinNameLengthForSuggestingShorterName = 12;

		public Type InputDataType
		{
			get { return typeof(XmlInputData); }
		}

		public HcEvaluationResult Evaluate(List<Assembly> apiAssemblies, IEnumerable<ConceptInstance> data, IHcEvaluationInput hcInputData, IEnumerable<HcEvaluationResult> otherHcData, IDE ide = IDE.Unknown)
		{
			// A null input gives no result at all, but input of any other type is a caller error
			// and throws.
			if (hcInputData == null)
				return null;
			XmlInputData xmlInputData = hcInputData as XmlInputData;
			if (xmlInputData == null)
				throw new ArgumentException("hcInputData must be XmlInputData", "hcInputData");

			// The base of 15 is counted once per file, however many elements there are;
			// per-element costs go into ComplexityData.
			return new HcEvaluationResult
			       	{
			       		HighLevelConcept = this,
			       		GeneralComplexity = XmlBaseComplexity,
			       		GeneralSuggestions = GetGeneralSuggestions(xmlInputData.SchemaAvailable),
			       		ComplexityData = GenerateComplexityDataForXmlElements(xmlInputData.Elements, xmlInputData.SchemaAvailable)
			       	};
		}

		private List<string> GetGeneralSuggestions(bool schemaAvailable)
		{
			List<string> result = new List<string>();
			result.Add("XML doesn't have very good usability and should only be used when it is necessary to change the configuration without recompiling. Otherwise consider e.g. using annotations or a fluent interface instead.");
			
			// The first suggestion is always given; this one is added only when there is no
			// schema.
			if (!schemaAvailable)
				result.Add("Consider making a schema available to enable auto completion in the XML.");
			return result;
		}

		private List<HcComplexityData> GenerateComplexityDataForXmlElements(IEnumerable<XmlElement> xmlElements, bool schemaAvailable)
		{
			// An empty Elements list gives an empty ComplexityData list rather than null.
			return xmlElements.Select(e => GenerateComplexityDataForXmlElement(e, schemaAvailable)).ToList();
		}

		private HcComplexityData GenerateComplexityDataForXmlElement(XmlElement xmlElement, bool schemaAvailable)
		{
			return new HcComplexityData
			       	{
			       		HighLevelConcept = this,
						Description = "XML element: <" + xmlElement.Name + " " + string.Join(" ", xmlElement.Attributes.Select(a => a.Name)) + " />",
						SearchComplexity = CalculateSearchComplexity(xmlElement, schemaAvailable), 
						UsageComplexity = CalculateUsageComplexity(xmlElement, schemaAvailable),
						NumberOfUsages = xmlElement.NumberOfUsages,
				        Suggestions = GetSuggestions(xmlElement, schemaAvailable)			       		
			       	};
		}

		private float CalculateSearchComplexity(XmlElement xmlElement, bool schemaAvailable)
		{
			// For example, an element with two attributes and a schema gives 8 + 6 + 6 = 20 before
			// learning effects. Without a schema each term is multiplied by 1.5, giving 12 + 9 + 9
			// = 30, and each term is then adjusted by that item's own usage counts.
			return CalculateSearchComplexity(ElementSearchComplexity, xmlElement, schemaAvailable) +
			       xmlElement.Attributes.Sum(attr => CalculateSearchComplexity(AttributeSearchComplexity, attr, schemaAvailable));
		}

		private float CalculateSearchComplexity(float baseComplexity, UsedItem item, bool schemaAvailable)
		{
			float result = baseComplexity;
			// The schema multiplier is applied before the learning effect, so repeated usages
			// reduce the already increased cost.
			if (!schemaAvailable)
				result *= NoSchemaSearchMultiplicator;
			return LearningEffect.Search.CalculateComplexityForMultipleUsages(result, item.NumberOfUsages, item.PreviousUsages);
		}

		/// <summary>
		/// Usage costs go through this separate LearningEffect instance, while search costs use the
		/// shared LearningEffect.Search.
		/// </summary>
		private readonly LearningEffect _increasedXmlUsageLearningEffect = new LearningEffect(0.5f, 1.5f);
		private readonly InformationLookup _externalInformationLookup = new InformationLookup();

		private float CalculateUsageComplexity(XmlElement xmlElement, bool schemaAvailable)
		{
			float result = CalculateUsageComplexity(ElementUsageComplexity, xmlElement, schemaAvailable) +
			               xmlElement.Attributes.Sum(attr => CalculateUsageComplexity(AttributeUsageComplexity, attr, schemaAvailable));
			// External lookup costs are added after the learning effect, so repeated usages do not
			// reduce them. The element and each flagged attribute are charged separately.
			if (xmlElement.NeedsLookupOfExternalInformation)
				result += _externalInformationLookup.CalculateCost(xmlElement);
			result +=
				xmlElement.Attributes.Where(a => a.NeedsLookupOfExternalInformation).
					Sum(attr => _externalInformationLookup.CalculateCost(attr));
			return result;
		}

		private float CalculateUsageComplexity(float baseComplexity, UsedItem item, bool schemaAvailable)
		{
			float result = baseComplexity;
			if (!schemaAvailable)
				result *= NoSchemaUsageMultiplicator;
			return _increasedXmlUsageLearningEffect.CalculateComplexityForMultipleUsages(result, item.NumberOfUsages, item.PreviousUsages);
		}

		private List<string> GetSuggestions(XmlElement xmlElement, bool schemaAvailable)
		{
			// With a schema this returns null rather than an empty list, so anything reading
			// Suggestions must allow for null.
			if (schemaAvailable)
				return null;
			List<string> result = new List<string>();
			// The element name is checked first, then each attribute name. The bound is inclusive,
			// so a 12-character name already triggers a suggestion.
			foreach (string name in new[]{xmlElement.Name}.Concat(xmlElement.Attributes.Select(a=>a.Name)))
			{
				if (name.Length >= MinNameLengthForSuggestingShorterName)
					result.Add("The name " + name + " is rather long, especially when there is no auto completion available - consider making it shorter.");
			}
			return result;
		}
	}

	/// <summary>
	/// Holds one configured element together with its usage counts. The constructor creates an
	/// empty Attributes list, so the attribute sums in Xml also work for an element without
	/// attributes.
	/// </summary>
	public class XmlElement : UsedItem
	{
		private string _name;
		private bool _needsLookupOfExternalInformation;
		private List<XmlAttribute> _attributes;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public bool NeedsLookupOfExternalInformation
		{
			get { return _needsLookupOfExternalInformation; }
			set { _needsLookupOfExternalInformation = value; }
		}


		public List<XmlAttribute> Attributes
		{
			get { return _attributes; }
			set { _attributes = value; }
		}

		public XmlElement()
		{
			Attributes = new List<XmlAttribute>();
		}
	}

	public class XmlAttribute : UsedItem
	{
		private string _name;
		private bool _needsLookupOfExternalInformation;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public bool NeedsLookupOfExternalInformation
		{
			get { return _needsLookupOfExternalInformation; }
			set { _needsLookupOfExternalInformation = value; }
		}
	}

	/// <summary>
	/// Input for Xml.Evaluate. Elements starts empty, so an evaluation with nothing added returns
	/// only the base complexity and the general suggestions.
	/// </summary>
	public class XmlInputData : IHcEvaluationInput
	{
		private List<XmlElement> _elements;
		private string _configFileName;
		private bool _schemaAvailable;

		public List<XmlElement> Elements
		{
			get { return _elements; }
			set { _elements = value; }
		}

		public string ConfigFileName
		{
			get { return _configFileName; }
			set { _configFileName = value; }
		}

		public bool SchemaAvailable
		{
			get { return _schemaAvailable; }
			set { _schemaAvailable = value; }
		}

		public XmlInputData()
		{
			Elements = new List<XmlElement>();
		}
	}
}
