/*
 * Describes how an API uses XML configuration through the evaluator's XML input data. The file
 * name and schema flag are single values, and elements accumulate in a list. XmlElement returns
 * the element it adds, so that XmlAttribute calls can be chained onto it.
 */
using System.Linq.Expressions;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.HCs;

namespace ApiConceptsFramework.FluentApi
{
  public static class XmlExtensions
  {
    /// <summary>
    /// Overwrites any earlier file name and schema flag, so only the last call counts.
    /// </summary>
    public static void XmlConfigurationFile(this ApiEvaluator eval, string filename, bool schemaAvailable)
    {
      var inputData = eval.GetOrCreateHcInputData<HCs.XmlInputData>();
      inputData.ConfigFileName = filename;
      inputData.SchemaAvailable = schemaAvailable;
    }

    public static HCs.XmlElement XmlElement(this ApiEvaluator eval, string elementName, int numberOfUsages = 1, int previousUsages = 0, bool needsLookupOfExternalInformation = false)
    {
      var inputData = eval.GetOrCreateHcInputData<HCs.XmlInputData>();
      var element = new HCs.XmlElement { Name = elementName, NumberOfUsages = numberOfUsages, PreviousUsages = previousUsages, NeedsLookupOfExternalInformation = needsLookupOfExternalInformation };
      inputData.Elements.Add(element);
      // Returning the added element lets callers write eval.XmlElement("a").XmlAttribute("b").
      return element;
    }

    public static HCs.XmlElement XmlAttribute(this HCs.XmlElement element, string attributeName, int numberOfUsages = 1, int previousUsages = 0, bool needsLookupOfExternalInformation = false)
    {
      element.Attributes.Add(new HCs.XmlAttribute { Name = attributeName, NumberOfUsages = numberOfUsages, PreviousUsages = previousUsages, NeedsLookupOfExternalInformation = needsLookupOfExternalInformation });
      // Returns the same element, not the attribute, so several attributes can be chained onto one
      // element.
      return element;
    }
  }
}
