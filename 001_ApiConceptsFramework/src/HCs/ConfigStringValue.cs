/*
 * A config string plus the usage counts from UsedItem that ConfigString feeds into its learning
 * effects.
 */
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework.HCs
{
    public class ConfigStringValue : UsedItem
    {
        public string ConfigString { get; set; }
    }
}
