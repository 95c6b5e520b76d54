/*
 * Provides IWithDrawalList objects through the shared GenericFactory lookup, nothing added.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class WithDrawalListFactory : GenericFactory<IWithDrawalList> { }
}
