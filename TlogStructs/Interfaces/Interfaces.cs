namespace TlogStructs.Interfaces
{
    /// <summary>configuration of the TLog reader, implemented by the plug-in (ConfigurationFactory)</summary>
    public interface IConfiguration { }

    /// <summary>the TLog reader, implemented by the plug-in (TlogReaderFactory)</summary>
    public interface ITlogInterface { }
}
