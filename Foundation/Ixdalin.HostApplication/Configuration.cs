/*
 * Reads typed sections from the program's configuration file and turns the XML of the wiring
 * section into object definitions for the IoC stack. Definitions are filtered by wiring name and
 * by condition.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using Ixdalin.IoCServiceProvider;

namespace Ixdalin.Configuration
{
    public static class BvmsConfigurationManager
    {
        /// <summary>The named section of the running program's configuration file.</summary>
        public static T GetSection<T>(string sectionName) where T : class
        {
            // A section the file does not declare gives null. A handler that returns an object of
            // another type makes this cast throw InvalidCastException.
            return (T)ConfigurationManager.GetSection(sectionName);
        }
    }
}

namespace Ixdalin.Vms.Client.Shared.ClientFoundation.ConfigSection
{
    /// <summary>
    /// The wiring section: &lt;wiring name="..."&gt; elements holding &lt;object name="..." type="..."
    /// condition="Allways"/&gt; (condition optional, Allways by default).
    /// </summary>
    public class WiringConfigSection : IConfigurationSectionHandler
    {
        private XmlNode section;

        public object Create(object parent, object configContext, XmlNode sectionNode)
        {
            // A new handler instance becomes the section object and keeps the raw node, so every
            // later ObjectDefinitions call queries that node.
            return new WiringConfigSection { section = sectionNode };
        }

        public IEnumerable<ObjectDefinition> ObjectDefinitions(string wiringName, Condition condition)
        {
            var objects = section.SelectNodes("wiring[@name='" + wiringName + "']/object").Cast<XmlElement>();
            // An element without a condition attribute counts as Allways. The attribute is
            // compared with the enum member's name exactly, case included. Type.GetType with
            // throwOnError set throws on an unknown type name instead of giving null. ToList runs
            // the query at once, so any such error is raised here and not later.
            return objects
                .Where(o => (o.HasAttribute("condition") ? o.GetAttribute("condition") : nameof(Condition.Allways)) == condition.ToString())
                .Select(o => new ObjectDefinition(o.GetAttribute("name"),
                    Type.GetType(o.GetAttribute("type"), true)))
                .ToList();
        }
    }
}
