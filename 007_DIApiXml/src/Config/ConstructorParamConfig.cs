/*
 * Raw name and binding attributes of one constructor Param element, null when absent.
 */
namespace DIApi.Xml.Config
{
    internal class ConstructorParamConfig
    {
        public string Name { get; set; }
        public string Binding { get; set; }
    }
}
