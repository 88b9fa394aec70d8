/*
 * Raw string attributes of one XML binding element; absent attributes stay null.
 */
namespace DIApi.Xml.Config
{
    internal class BindingConfig
    {
        public string Type { get; set; }
        public string BindTo { get; set; }
        public string Name { get; set; }
        public string Scope { get; set; }
    }
}
