// Stand-in for Unity.Configuration's UnityConfigurationSection, which NuGet does not serve here.
// Only what Talnelio.Common.IoC.Container calls: a <unity> section holding <container> elements,
// each with <register type="..." mapTo="..." name="..."/> lines, applied to a Unity container.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Unity.Configuration
{
    public class UnityConfigurationSection : ConfigurationSection
    {
        private readonly ContainerElementCollection containers = new ContainerElementCollection();

        public ContainerElementCollection Containers
        {
            get { return this.containers; }
        }

        protected override void DeserializeSection(XmlReader reader)
        {
            var doc = new XmlDocument();
            doc.Load(reader);
            foreach (XmlElement containerNode in doc.DocumentElement.GetElementsByTagName("container"))
            {
                var container = new ContainerElement(containerNode.GetAttribute("name"));
                foreach (XmlElement register in containerNode.GetElementsByTagName("register"))
                {
                    container.Registrations.Add(new RegisterElement(register.GetAttribute("type"), register.GetAttribute("mapTo"), register.GetAttribute("name")));
                }
                this.containers.Add(container);
            }
        }
    }

    public class ContainerElementCollection : List<ContainerElement>
    {
        /// <summary>The container without a name, else none.</summary>
        public ContainerElement Default
        {
            get { return this.Find(c => string.IsNullOrEmpty(c.Name)) ?? new ContainerElement(string.Empty); }
        }
    }

    public class ContainerElement
    {
        public ContainerElement(string name)
        {
            this.Name = name;
            this.Registrations = new List<RegisterElement>();
        }

        public string Name { get; private set; }

        public List<RegisterElement> Registrations { get; private set; }

        public void Configure(IUnityContainer container)
        {
            foreach (var registration in this.Registrations)
            {
                registration.Apply(container);
            }
        }
    }

    public class RegisterElement
    {
        public RegisterElement(string typeName, string mapToName, string name)
        {
            this.TypeName = typeName;
            this.MapToName = mapToName;
            this.Name = name;
        }

        public string TypeName { get; private set; }

        public string MapToName { get; private set; }

        public string Name { get; private set; }

        public void Apply(IUnityContainer container)
        {
            var from = Type.GetType(this.TypeName, true);
            var to = string.IsNullOrEmpty(this.MapToName) ? from : Type.GetType(this.MapToName, true);
            container.RegisterType(from, to, string.IsNullOrEmpty(this.Name) ? null : this.Name, null);
        }
    }
}
