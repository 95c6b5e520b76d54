namespace TlogStructs.Factory
{
    /// <summary>
    /// Implemented by the plug-in's class of T: creates the plug-in's object (GenericFactory&lt;T&gt; finds and keeps it)
    /// </summary>
    public interface IGenericFactory<T> where T : class
    {
        /// <summary>
        /// T is a reference type, so an implementation may return null.
        /// </summary>
        T CreateInstance();
    }
}
