/*
 * Raw name and binding attributes of one Property element, null when absent.
 */
namespace DIApi.Xml.Config
{
    internal class PropertyConfig
    {
        public string Name { get; set; }
        public string Binding { get; set; }
    }
}
