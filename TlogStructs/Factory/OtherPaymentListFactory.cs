/*
 * Provides IOtherPaymentList objects through the shared GenericFactory lookup, nothing added.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class OtherPaymentListFactory : GenericFactory<IOtherPaymentList> { }
}
