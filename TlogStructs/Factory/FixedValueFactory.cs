/*
 * Two factories, for IFixedValue and IFixedValueDatabase, both using GenericFactory unchanged.
 */
using BackofficeInterface;

namespace TlogStructs.Factory
{
    public class FixedValueFactory : GenericFactory<IFixedValue> { }

    public class FixedValueDbFactory : GenericFactory<IFixedValueDatabase> { }
}
