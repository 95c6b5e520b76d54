/*
 * Provides IConfiguration objects through the shared GenericFactory lookup, nothing added.
 */
using TlogStructs.Interfaces;

namespace TlogStructs.Factory
{
    public class ConfigurationFactory : GenericFactory<IConfiguration> { }
}
