/*
 * Shared constant strings: data and add-in version labels, a pack URI for the export button image,
 * and file names for the mapping and export settings files.
 */
namespace Revit2019.Util
{
    public class StringDefine
    {
        #region IFCExportUIControl
        static public readonly string DATA_VERSION = "1.1";
        static public readonly string ADDIN_VERSION = "2.2";
        static public readonly string IMAGE_EXPORT = "/IXNERIA.RevitExport_2017;component/Images/export.png";
        static public readonly string MAPPING_FILE_NAME = "revitifctype.mapping";
        static public readonly string EXPORT_SETTINGS = "exportsettings.json";
        static public readonly string EXPORT_UI_SETTINGS = "exportuisettings.json";
        #endregion
    }
}
