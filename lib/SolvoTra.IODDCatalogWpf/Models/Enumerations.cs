namespace SolvoTra.IODDCatalogWpf.Models
{
    /// <summary>
    /// How strictly an IODD is checked on import (the settings' choice).
    /// </summary>
    public enum IoddImportValidation
    {
        None,
        Valid,
        ValidCrc,
        WarningUIAllowed
    }

    /// <summary>
    /// The UI theme; the settings window maps its combo box index to it in this order.
    /// </summary>
    public enum AppTheme : byte
    {
        Light,
        Dark
    }
}
