/*
 * Exports printable floor plans and sections to SVG files with PNG thumbnails, and room colours
 * for floor plans, for the 3D export to package. For each view it writes a PNG image and a DWF
 * inside a transaction that is rolled back. A native call then turns the DWF into SVG using a JSON
 * list of the view's element ids. While it runs, every Revit dialog is answered automatically. In
 * interactive mode each candidate view is made active, so it opens in the UI; the original view is
 * restored and the opened views are closed on the next Idling event. A failure on one view is
 * swallowed, so the result lists only views that converted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Newtonsoft.Json;
using Revit2019.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace Revit2019
{
    public  class View2DExport
    {
        private UIApplication _uiApplication;
        /// <summary>
        /// Ids of views opened by activation, kept until CloseActivatedViews closes them on the
        /// next idle tick.
        /// </summary>
        private readonly List<ElementId> _activatedViewIds = new List<ElementId>();
        //导出Svg矢量图
        [DllImport("RevitView2D.dll", EntryPoint = "GetView2DSvg", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetView2DSvg(string dwgfilename, string filename, string config, string exclude);
        public View2DExport(bool bAutoExport)
        {
            _autoExport = bAutoExport;
        }
        /// <summary>
        /// When true, no view is activated or closed and the active view is left alone.
        /// </summary>
        private readonly bool _autoExport;
        //获取视图集合
        public ViewSet GetExportableViews(Document doc, UIApplication uiApplication)
        {  
            // Every non-template printable floor plan or section is activated in interactive mode,
            // but only those at Medium or Coarse detail are returned; a Fine-detail plan is opened
            // yet not exported.
            ViewSet viewSet = new ViewSet();
            _activatedViewIds.Clear();
            var FilteredElementIterator= new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .GetElementIterator();
 
           FilteredElementIterator.Reset();
            while (FilteredElementIterator.MoveNext()) {
                Element element = FilteredElementIterator.Current;
                View view = element as View;
                if (view != null && !view.IsTemplate && view.CanBePrinted && (view.ViewType == ViewType.FloorPlan ||
                    view.ViewType == ViewType.Section))
                {
                    if (!_autoExport)
                    {
                        uiApplication.ActiveUIDocument.ActiveView = view;
                        _activatedViewIds.Add(view.Id);
                    }
                    
                    var val = view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL).AsInteger();
                    if ((val == (int)ViewDetailLevel.Medium || val == (int)ViewDetailLevel.Coarse) &&
                         (view.ViewType == ViewType.FloorPlan || view.ViewType == ViewType.Section))
                        viewSet.Insert(view);
                }
            }

            return viewSet;
        }
        //导出
        public List<View2DInfo> ExportView2D(Document document, UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            // Paired with the removal in the finally block at the end, so an exception thrown
            // outside the per-view try leaves no handler attached.
            uiApplication.DialogBoxShowing += new EventHandler<DialogBoxShowingEventArgs>(this.SuppressDialog);


            List<View2DInfo> exportedView2DInfoList = new List<View2DInfo>();
            try
            {
                // All per-view files go under one fresh GUID folder in the system temp directory.
                string tempDirPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                if (!Directory.Exists(tempDirPath))
                    Directory.CreateDirectory(tempDirPath);
                // Remembered only in interactive mode, so the activation of each view can be
                // undone afterwards.
                View originalView = null;
                if (!_autoExport)
                    originalView = uiApplication.ActiveUIDocument.ActiveView;
                ViewSet plansViewSet = this.GetExportableViews(document, uiApplication);
                ViewSet tempViewSet = new ViewSet();
                // Anything the exports change in the model is discarded by the rollback after the
                // loop.
                using (Transaction transaction = new Transaction(document, "SetParameter"))
                {
                    transaction.Start();
                    foreach (View view in plansViewSet)
                    {
                        // The DWF export takes a view set, so it is refilled with just the current
                        // view each time.
                        tempViewSet.Clear();
                        tempViewSet.Insert(view);
                        // Any failure for one view, in the image, DWF or SVG step, skips just that
                        // view through the empty catch. The ids and unique ids of all non-type
                        // elements visible in the view go to the native converter as JSON.
                        try {
                            //构件Id json
                            var elements = new FilteredElementCollector(document, view.Id)
                                        .WhereElementIsNotElementType().ToList();
                            var elementInfos = new List<ElemetInfo>();
                            foreach (var item in elements)
                                elementInfos.Add(new ElemetInfo
                                {
                                    elementId = item.Id.IntegerValue,
                                    elementGuid = item.UniqueId
                                });
                          var elementJson= JsonConvert.SerializeObject(elementInfos);

                            // Each view gets its own subfolder because the image and DWF exports use
                            // fixed names ("image", "IXNERIA") that would clash otherwise.
                            string tempDirPath1 = Path.Combine(tempDirPath, Guid.NewGuid().ToString());
                            if (!Directory.Exists(tempDirPath1))
                                Directory.CreateDirectory(tempDirPath1);
                            // Names follow document-viewtype-viewname, e.g. Tower-FloorPlan-Level
                            // 1; an unsaved document gives an empty first part.
                            string fileName = string.Format("{0}-{1}-{2}", Path.GetFileNameWithoutExtension(document.PathName), view.ViewType, view.ViewName);
                            string dwfFilePath = Path.Combine(tempDirPath1, string.Format("{0}.dwf", fileName));
                            string svgFilePath = Path.Combine(tempDirPath1, string.Format("{0}.svg", fileName));
                            string thumbnailImagePath = Path.Combine(tempDirPath1, string.Format("{0}.png", fileName));
                            string colorFilePath = Path.Combine(tempDirPath1, string.Format("{0}.json", fileName));

                            ImageExportOptions exportImage = new ImageExportOptions();
                            exportImage.ZoomType = ZoomFitType.FitToPage;
                            exportImage.SetViewsAndSheets(new List<ElementId> {
                           view.Id
                         });
                            exportImage.ExportRange = ExportRange.SetOfViews;
                            // Revit names the image file from this prefix joined with
                            // ImageExportOptions.GetFileName, which the move below relies on; if
                            // the names differ, Move throws and the view is dropped.
                            exportImage.FilePath = Path.Combine(tempDirPath1, "image");
                            exportImage.FitDirection = FitDirectionType.Horizontal;
                            exportImage.HLRandWFViewsFileType = ImageFileType.PNG;
                            exportImage.ShadowViewsFileType = ImageFileType.PNG;
                            exportImage.ImageResolution = ImageResolution.DPI_300;

                            document.ExportImage(exportImage);

                            System.IO.File.Move(Path.Combine(tempDirPath1, string.Format("image{0}.png", ImageExportOptions.GetFileName(document, view.Id))), thumbnailImagePath);

                            DWFExportOptions dwfExportOptions = new DWFExportOptions();
                            Parameter viewDetailLevel = view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL);
                            // Coarse or undefined detail takes the default format, any other Lossless.
                            if (viewDetailLevel.AsInteger() == (int)ViewDetailLevel.Coarse || viewDetailLevel.AsInteger() == (int)ViewDetailLevel.Undefined)
                                dwfExportOptions.ImageFormat = DWFImageFormat.Default;
                            else
                                dwfExportOptions.ImageFormat = DWFImageFormat.Lossless;
                            dwfExportOptions.ExportObjectData = true;
                            dwfExportOptions.ExportTexture = false;
                            // Written as IXNERIA.dwf in the view's subfolder, then copied to the
                            // name-based path.
                            document.Export(tempDirPath1, "IXNERIA", tempViewSet, dwfExportOptions);

                            File.Copy(Path.Combine(tempDirPath1, "IXNERIA.dwf"), dwfFilePath);

                            // The native GetView2DSvg receives the DWF path, the SVG path to
                            // write, the element JSON and the colour file path. A result other
                            // than 0 leaves the view out of the list, though its files stay in the
                            // temp folder.
                            if (File.Exists(dwfFilePath) && GetView2DSvg(dwfFilePath, svgFilePath, elementJson, colorFilePath) == 0)
                            {
                                View2DInfo view2DInfo = new View2DInfo();
                                view2DInfo.Thumbnail = thumbnailImagePath;
                                view2DInfo.name = string.Format("{0}-{1}", Path.GetFileNameWithoutExtension(document.PathName), view.ViewName);
                                view2DInfo.FileFullPath = svgFilePath;
                                // Anything that is not a floor plan, here sections, is tagged
                                // SectionPlan.
                                view2DInfo.exportFileType = (view.ViewType == ViewType.FloorPlan) ? ExportFileType.FloorPlan : ExportFileType.SectionPlan;
                                exportedView2DInfoList.Add(view2DInfo);

                                // Room colours are attached only to floor plans that have an
                                // associated level and for which the converter wrote a colour
                                // file; the level's integer id is the key the caller merges on.
                                if (view.ViewType == ViewType.FloorPlan)
                                {
                                    Level level = view.GenLevel;
                                    if (level != null)
                                    {
                                        if (File.Exists(colorFilePath))
                                        {
                                            RoomColor roomColor = JsonConvert.DeserializeObject<RoomColor>(File.ReadAllText(colorFilePath));

                                            view2DInfo.levelElementId = level.Id.IntegerValue;
                                            view2DInfo.roomColor = roomColor;
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception)
                        {

                        }

                    }
                    // Rolled back rather than committed, so the model is left as it was before the
                    // loop.
                    transaction.RollBack();
                    if (!_autoExport && originalView != null)
                    {
                        uiApplication.ActiveUIDocument.ActiveView = originalView;
                    }
                }
                // Closing the opened views is left to the next Idling event, whose handler removes
                // itself after one run.
                if (!_autoExport)
                    uiApplication.Idling += new EventHandler<IdlingEventArgs>(this.CloseActivatedViews);
            }
            finally
            {
                uiApplication.DialogBoxShowing -= new EventHandler<DialogBoxShowingEventArgs>(this.SuppressDialog);
            }
            return exportedView2DInfoList;
        }
        /// <summary>
        /// Closes every open UI view whose id was recorded during activation, including a view the
        /// user already had open if it was activated. It then clears the list and unsubscribes, so
        /// it runs once.
        /// </summary>
        private void CloseActivatedViews(object sender, IdlingEventArgs e)
        {
            if (_uiApplication.ActiveUIDocument != null)
            {
                IList<UIView> openUiViews = _uiApplication.ActiveUIDocument.GetOpenUIViews();
                if (openUiViews != null)
                {
                    foreach (UIView openUiView in openUiViews)
                        if (_activatedViewIds.Where(p => p == openUiView.ViewId).Any())
                            openUiView.Close();
                }
            }
            _activatedViewIds.Clear();
            _uiApplication.Idling -= new EventHandler<IdlingEventArgs>(this.CloseActivatedViews);
        }
        /// <summary>
        /// Answers every dialog raised during the export with the fixed result code 7, so none
        /// waits for the user.
        /// </summary>
        private void SuppressDialog(object sender, DialogBoxShowingEventArgs e)
        {
            e.OverrideResult(7);
        }
    }
}
