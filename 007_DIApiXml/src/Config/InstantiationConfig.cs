/*
 * One instantiation rule; both lists stay null unless their XML element exists.
 */
using System.Collections.Generic;

namespace DIApi.Xml.Config
{
    internal class InstantiationConfig
    {
        public string Type { get; set; }
        public List<ConstructorParamConfig> ConstructorParams { get; set; }
        public List<PropertyConfig> Properties { get; set; }
    }
}
