/*
 * Provides ISalePrice objects through the shared GenericFactory lookup, nothing added.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class SalePriceFactory : GenericFactory<ISalePrice> { }
}
