// Stand-in for Revit's API: not Revit. These members are reached only by the 2D drawing export
// (View2DExport), which nothing turns on: they only compile.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum ZoomFitType { FitToPage }
    public enum ExportRange { SetOfViews }
    public enum FitDirectionType { Horizontal }
    public enum ImageFileType { PNG }
    public enum ImageResolution { DPI_300 }
    public enum DWFImageFormat { Default, Lossless }

    public class ImageExportOptions
    {
        public ZoomFitType ZoomType { get; set; }
        public ExportRange ExportRange { get; set; }
        public string FilePath { get; set; }
        public FitDirectionType FitDirection { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; }
        public ImageFileType ShadowViewsFileType { get; set; }
        public ImageResolution ImageResolution { get; set; }

        public void SetViewsAndSheets(IList<ElementId> viewsAndSheets) { }

        public static string GetFileName(Document document, ElementId viewId) { return null; }
    }

    public class DWFExportOptions
    {
        public DWFImageFormat ImageFormat { get; set; }
        public bool ExportObjectData { get; set; }
        public bool ExportTexture { get; set; }
    }

    public partial class Document
    {
        /// <summary>
        /// Neither export writes anything here, and Export always returns false, where Revit writes
        /// the image or DWF files.
        /// </summary>
        public void ExportImage(ImageExportOptions options) { }

        public bool Export(string folder, string name, ViewSet views, DWFExportOptions options) { return false; }
    }
}
