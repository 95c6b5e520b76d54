/*
 * Maps a configuration section holding a "hosts" collection, in which each element gives a Tid
 * with optional Host, Port and Signpad values; the collection creates the elements and keys them
 * by Tid.
 */
using System;
using System.Configuration;

namespace HID
{
    public class HIDHostElement : ConfigurationSection
    {
        /// <summary>
        /// Tid is required and is the value GetElementKey returns, so it is what identifies an
        /// element within the hosts collection.
        /// </summary>
        [ConfigurationProperty("Tid", IsKey = true, IsRequired = true)]
        public string Tid
        {
            get { return (string)base["Tid"]; }
        }

        [ConfigurationProperty("Host")]
        public string Host
        {
            get { return (string)base["Host"]; }
        }

        [ConfigurationProperty("Port" )]
        public int Port
        {
            get { return (int)(base["Port"]); }
        }

        [ConfigurationProperty("Signpad")]
        public string Signpad
        {
            get { return (string)base["Signpad"]; }
        }
    }

    [ConfigurationCollection( typeof(HIDHostElement))]
    public class HIDHostElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Called by the configuration system for each element it reads into the collection.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new HIDHostElement();
        }

        protected override Object
            GetElementKey(ConfigurationElement element)
        {
            return ((HIDHostElement)element).Tid;
        }
    }

    public class HIDConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("hosts")]
        public HIDHostElementCollection Hosts
        {
            get { return (HIDHostElementCollection)base["hosts"]; }
        }
    }
}
