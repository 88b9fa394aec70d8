/*
 * Parses a container XML file into a ContainerConfig. Read loads the root element and rejects any
 * direct child other than Bindings or Instantiations. It then fills the binding list and the
 * instantiation list in document order. Each nested element is checked by name, and a mismatch
 * throws ContainerConfigurationException. Attributes are copied as raw strings, with null for a
 * missing one, so type lookup and value checks are left to DIContainer.
 */
using System.Linq;
using System.Xml;
using DIApi.Xml.Config;
using System.Xml.Linq;

namespace DIApi.Xml
{
    internal static class ContainerConfigReader
    {
        public static ContainerConfig Read(string configFile)
        {
            var config = new ContainerConfig();

            XElement containerElement;
            // With DTDs prohibited, a document that contains one makes loading throw XmlException,
            // and no resolver is set for external references.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(configFile, settings))
            {
                // The reader is closed once the whole tree is in memory; the name of the root
                // element itself is never checked.
                containerElement = XElement.Load(reader);
            }

            // Only direct children are checked here; a root with neither element yields a config
            // with two empty lists.
            LookForInvalidElementNames(containerElement, "Bindings", "Instantiations");

            ReadBindings(containerElement, config);
            ReadInstantiationRules(containerElement, config);

            return config;
        }

        /// <summary>
        /// Throws on the first direct child whose name is not in validNames. The comparison is by
        /// XName, so an element in an XML namespace never matches these plain names.
        /// </summary>
        private static void LookForInvalidElementNames(this XElement element, params string[] validNames)
        {
            foreach (var child in element.Elements())
            {
                if (!validNames.Any(n => child.Name == n))
                    throw new ContainerConfigurationException("Invalid xml element name in configuration: \"" + child.Name + "\"");
            }
        }

        private static void ReadBindings(XElement containerElement, ContainerConfig config)
        {
            // Element returns only the first matching child, so a second Bindings element is
            // ignored.
            var bindingsElement = containerElement.Element("Bindings");
            if (bindingsElement != null)
            {
                foreach (var binding in bindingsElement.Elements())
                {
                    // Every child of Bindings must be named Binding, or reading stops with an
                    // exception.
                    CheckIfElementIsNamedCorrectly(binding, "Binding");
                    var bindingConfig = new BindingConfig
                    {
                        Type = GetValueOrNull(binding.Attribute("type")),
                        BindTo = GetValueOrNull(binding.Attribute("bindTo")),
                        Name = GetValueOrNull(binding.Attribute("name")),
                        Scope = GetValueOrNull(binding.Attribute("scope")),
                    };
                    config.Bindings.Add(bindingConfig);
                }
            }
        }

        private static void ReadInstantiationRules(XElement containerElement, ContainerConfig config)
        {
            // As with Bindings, only the first Instantiations element is read.
            var instantiationsElement = containerElement.Element("Instantiations");
            if (instantiationsElement != null)
            {
                foreach (var type in instantiationsElement.Elements())
                {
                    CheckIfElementIsNamedCorrectly(type, "Instantiation");
                    var typeConfig = new InstantiationConfig
                    {
                        Type = GetValueOrNull(type.Attribute("type")),
                    };

                    // An Instantiation may only contain Constructor or Properties elements, and
                    // only the first of each is read.
                    type.LookForInvalidElementNames("Constructor", "Properties");
                    ReadCtorParams(type, typeConfig);
                    ReadProperties(type, typeConfig);

                    config.InstantiationRules.Add(typeConfig);
                }
            }
        }

        private static void ReadCtorParams(XElement typeElement, InstantiationConfig typeConfig)
        {
            var constructorElement = typeElement.Element("Constructor");
            if (constructorElement != null)
            {
                // The list exists only when a Constructor element exists. An empty Constructor
                // element gives an empty list, which DIContainer matches against a parameterless
                // public constructor; no element leaves the list null.
                typeConfig.ConstructorParams = new System.Collections.Generic.List<ConstructorParamConfig>();
                foreach (var param in constructorElement.Elements())
                {
                    CheckIfElementIsNamedCorrectly(param, "Param");
                    typeConfig.ConstructorParams.Add(new ConstructorParamConfig
                    {
                        Name = GetValueOrNull(param.Attribute("name")),
                        Binding = GetValueOrNull(param.Attribute("binding")),
                    });
                }
            }
        }

        /// <summary>
        /// Requires an exact name match and throws the same message as the top-level check.
        /// </summary>
        private static void CheckIfElementIsNamedCorrectly(XElement element, string name)
        {
            if (element.Name != name)
                throw new ContainerConfigurationException("Invalid xml element name in configuration: \"" + element.Name + "\"");
        }

        private static void ReadProperties(XElement typeElement, InstantiationConfig typeConfig)
        {
            var propertiesElement = typeElement.Element("Properties");
            if (propertiesElement != null)
            {
                // An empty Properties element gives an empty list, which DIContainer skips unless
                // a Constructor element is also present.
                typeConfig.Properties = new System.Collections.Generic.List<PropertyConfig>();
                foreach (var param in propertiesElement.Elements())
                {
                    CheckIfElementIsNamedCorrectly(param, "Property");
                    typeConfig.Properties.Add(new PropertyConfig
                    {
                        Name = GetValueOrNull(param.Attribute("name")),
                        Binding = GetValueOrNull(param.Attribute("binding")),
                    });
                }
            }
        }

        /// <summary>
        /// Turns a missing attribute into null; an attribute that is present always yields its
        /// text.
        /// </summary>
        private static string GetValueOrNull(this XAttribute attr)
        {
            if (attr == null)
                return null;
            else
                return attr.Value;
        }
    }
}
