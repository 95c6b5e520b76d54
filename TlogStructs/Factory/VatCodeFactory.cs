/*
 * Provides IVatCode objects through the shared GenericFactory lookup, nothing added.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class VatCodeFactory : GenericFactory<IVatCode> { }
}
