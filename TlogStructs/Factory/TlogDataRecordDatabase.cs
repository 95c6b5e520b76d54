/*
 * Provides ITlogDataRecordDatabase objects through the shared GenericFactory lookup, unchanged.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class TlogDataRecordDatabase : GenericFactory<ITlogDataRecordDatabase> { }
}
