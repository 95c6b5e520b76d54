/*
 * Provides ITlogInterface objects through the shared GenericFactory lookup, nothing added.
 */
using TlogStructs.Interfaces;

namespace TlogStructs.Factory
{
    public class TlogReaderFactory : GenericFactory<ITlogInterface> { }
}
