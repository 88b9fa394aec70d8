/*
 * Lists one instance of each of the six high-level concepts that the fluent API knows, in a fixed
 * order.
 */
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.HCs;

namespace ApiConceptsFramework.FluentApi
{
  internal class HighLevelConcepts
  {
    public static readonly IHighLevelConcept[] List =
    {
      new Factory(),
      new FluentInterface(),
      new Xml(),
      new ConfigString(),
      new ClassSwitches(),
      new InformationLookup()
    };
  }
}
