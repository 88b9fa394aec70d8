/*
 * Input for ConfigString evaluation: the config strings and their usage counts. The list starts
 * empty so callers can add to it directly.
 */
using ApiConceptsFramework.Contract;
using System.Collections.Generic;

namespace ApiConceptsFramework.HCs
{
    public class ConfigStringInputData : IHcEvaluationInput
    {
        public List<ConfigStringValue> ConfigStrings { get; set; }

        public ConfigStringInputData()
        {
            ConfigStrings = new List<ConfigStringValue>();
        }
    }
}
