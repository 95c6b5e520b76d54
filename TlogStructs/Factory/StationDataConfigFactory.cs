/*
 * Provides the station configuration whose connection string the report details use.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class StationDataConfigFactory : GenericFactory<IStationDataConfiguration> { }
}
