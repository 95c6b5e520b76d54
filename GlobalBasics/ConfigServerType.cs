using System;

namespace GlobalBasics
{
    /// <summary>
    /// Enum om het servertype aan te geven
    /// </summary>
    public enum ConfigServerType
    {
        /// <summary>
        /// Geeft aan dit een kassa/ webwinkelserver is
        /// </summary>
        Server = 1,
        /// <summary>
        /// Geeft aan dit een vestigingsserver is
        /// </summary>
        Redirector = 2,
        /// <summary>
        /// Wanneer het servertype niet bekend is
        /// </summary>
        Undefined = 99
    }
}
