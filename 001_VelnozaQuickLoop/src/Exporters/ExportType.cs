namespace Velnoza.QuickLoop.Exporters
{
    /// <summary>
    /// The names are the prefixes of the project's export attributes (ExportConsoleFormat, ...);
    /// the values are the positions ExportManager passes to ExporterFactory.
    /// </summary>
    public enum ExportType
    {
        ExportConsole = 0,
        ExportTextFile = 1,
        ExportSQL = 2,
        ExportODBC = 3,
        ExportXML = 4,
    }
}
