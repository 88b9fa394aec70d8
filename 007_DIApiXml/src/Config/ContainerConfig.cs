/*
 * Parsed container configuration; both lists start empty, so the reader can add to them without
 * null checks.
 */
using System.Collections.Generic;

namespace DIApi.Xml.Config
{
    internal class ContainerConfig
    {
        public List<BindingConfig> Bindings { get; set; }
        public List<InstantiationConfig> InstantiationRules { get; set; }

        public ContainerConfig()
        {
            Bindings = new List<BindingConfig>();
            InstantiationRules = new List<InstantiationConfig>();
        }
    }
}
