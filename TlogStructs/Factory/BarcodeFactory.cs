/*
 * Provides IBarcode objects through the shared GenericFactory lookup, nothing added.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class BarcodeFactory : GenericFactory<IBarcode> { }
}
