/*
 * Carries out one requested conversion. It opens the .rvt file, reports CAD and Revit links, and
 * creates a fine-detail temporary isometric 3D view. It then exports 2D views and room colours
 * into a temporary folder, runs a CustomExporter with ExportIXNERIAData over the 3D view into that
 * folder, and zips the folder to the target path. Progress and failures go out only through the
 * request's NotifyConvertMessage, and Execute brackets the work with RevitConvertBegin and
 * RevitConvertEnd, which the service uses as its busy flag. Each stage catches its own errors and
 * reports CommandError; once the document is open, a failure closes it without saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ICSharpCode.SharpZipLib.Core;
using Revit2019.Model;
using Revit2019.RevitConvert;
using Revit2019.Util;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace Revit2019.RvtConvertServer
{
    public class ConvertExternalCommand : IExternalEventHandler
    {
        private UIApplication m_revit;
        /// <summary>
        /// Supplies the source and target paths and the notification channel, and is set once in
        /// the constructor.
        /// </summary>
        private RvtConvertRequest m_rvtConvertRequest;

        public ConvertExternalCommand(RvtConvertRequest _rvtConvertRequest)
        {
            m_rvtConvertRequest = _rvtConvertRequest;
        }

        public void Execute(UIApplication app)
        {
            m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.RevitConvertBegin);
            // The UIApplication is kept for DoConvertOperation and ExportRvtData, which open the
            // file, run the 2D export and build the default settings through it.
            m_revit = app;
            // A missing command or an empty source or target path ends the run with only the Begin
            // and End notices.
            if (m_rvtConvertRequest == null || m_rvtConvertRequest.RvtConvertCommand == null ||
                string.IsNullOrEmpty(m_rvtConvertRequest.RvtConvertCommand.RvtFileFullPath) ||
                string.IsNullOrEmpty(m_rvtConvertRequest.RvtConvertCommand.Bimzip2FileFullPath))
            {
                //非法数据
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.RevitConvertEnd);
                return;
            }

            // The finally block sends RevitConvertEnd on every path out of the conversion, which
            // clears the service's busy flag; without it, a failure would leave later commands
            // rejected.
            try
            {
                try
                {
                    DoConvertOperation();
                }
                catch (Exception e)
                {
                }
            }
            finally
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.RevitConvertEnd);
            }
        }


        public string GetName()
        {
            // Name reported to Revit for this external event handler.
            return "IXNERIAService";
        }

        /// <summary>
        /// 具体转换工作
        /// </summary>
        private void DoConvertOperation()
        {
            if (m_revit == null)
            {
                return;
            }

            // A fresh GUID names the temporary view so that it cannot clash with an existing view
            // name.
            string tempViewName = Guid.NewGuid().ToString();

            Document doc = null;

            try
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.OpenIngRvtFile);

                // If opening fails, the catch reports the exception text and returns, since there
                // is no document to close yet.
                doc = m_revit.Application.OpenDocumentFile(m_rvtConvertRequest.RvtConvertCommand.RvtFileFullPath);

                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.OpenedRvtFile);
            }
            catch (Exception e)
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CommandError, e.Message);
                return;
            }

            try
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CheckIngRvtFile);

                IEnumerable<ElementId> externalFileReferences =
                    ExternalFileUtils.GetAllExternalFileReferences(doc);

                //指出有外部链接文件
                bool haseHasExternalLinked = false;
                // Only CAD and Revit links are reported, with one CheckIngRvtFile notice carrying
                // the element name for each link; other reference types pass without a notice.
                foreach (ElementId elementId in externalFileReferences)
                {
                    if (doc.GetElement(elementId).IsExternalFileReference())
                    {
                        Element element = doc.GetElement(elementId);
                        ExternalFileReference externalFileReference = doc.GetElement(elementId)
                            .GetExternalFileReference();
                        if (ExternalFileReferenceType.CADLink == externalFileReference.ExternalFileReferenceType
                            || ExternalFileReferenceType.RevitLink ==
                            externalFileReference.ExternalFileReferenceType)
                        {
                            //名称类型
                            string referenceTypeName = Enum.GetName(typeof(ExternalFileReferenceType),
                                externalFileReference.ExternalFileReferenceType);
                            m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CheckIngRvtFile,
                                "当前有外部链接文件:" + element.Name);
                            haseHasExternalLinked = true;
                        }
                    }
                }

                // Links are not fatal: a single warning says they are left out, and the check
                // still passes.
                if (haseHasExternalLinked)
                {
                    m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CheckIngRvtFile, "警告:外部链接文件将被忽略转换");
                }


                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CheckedPassRvtFile);
            }
            catch (Exception e)
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CommandError, e.Message);
                doc.Close(false);
                return;
            }

            View3D tempView = null;
            ExportSettings exportSettings = null;
            try
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.Createing3DView);

                //找到第一个3D
                IEnumerable<ViewFamilyType> views = (from elem in new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
                    let type = elem as ViewFamilyType
                    where type.ViewFamily == ViewFamily.ThreeDimensional
                    select type).AsEnumerable();

                // Creating the view needs an open transaction. The view takes the first 3D family
                // type, is given the GUID name and a fixed camera with eye (10,10,10), forward
                // (-1,0,1) and up (1,0,1), and is set to Fine detail.
                using (Transaction transaction = new Transaction(doc, "NewView3D"))
                {
                    XYZ direction = new XYZ(-1, 1, -1);
                    transaction.Start();
                    tempView = View3D.CreateIsometric(doc, views.First().Id);
                    tempView.ViewName = tempViewName;
                    XYZ eye = new XYZ(10, 10, 10);
                    XYZ forward = new XYZ(-1, 0, 1);
                    XYZ upward = new XYZ(1, 0, 1);
                    tempView.SetOrientation(new ViewOrientation3D(eye, forward, upward));
                    tempView.DetailLevel = ViewDetailLevel.Fine;
                    transaction.Commit();
                }

                // A second transaction, run after the view exists, sets MODEL_GRAPHICS_STYLE and
                // one further built-in parameter of the new view to 3.
                using (Transaction t = new Transaction(doc, "SetParameter"))
                {
                    t.Start();
                    tempView.get_Parameter(BuiltInParameter.MODEL_GRAPHICS_STYLE)
                        .Set(3);
                    tempView.get_Parameter((BuiltInParameter)(-1005165))
                        .Set(3);
                    t.Commit();
                }

                // exportSettings and tempView are both assigned only on this success path, so
                // reaching ExportRvtData means both are non-null.
                exportSettings = new IXNERIAExportor(doc, m_revit).GetDefaultExportSettings();
                exportSettings.IsExportSpace = false;
                exportSettings.IsExportTypeProperty = true;
                exportSettings.IsSharedCoordinate = true;
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.Created3DView);
            }
            catch (Exception e)
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CommandError, e.Message);
                doc.Close(false);
                return;
            }


            ExportRvtData(doc, tempView, exportSettings);
            // Closing with false means the temporary view and parameter changes are not saved back
            // to the .rvt file.
            doc.Close(false);
        }

        private void ExportRvtData(Document document, View3D view3D, ExportSettings exportSettings)

        {
            // The path stays empty until the folder is named, which lets the finally block skip
            // deletion if setup failed early.
            string tempFolder = string.Empty;
            try
            {
                //存储数据
                try
                {
                    //如果原文件存储直接删除
                    if (System.IO.File.Exists(m_rvtConvertRequest.RvtConvertCommand.Bimzip2FileFullPath))
                    {
                        // Any existing target file is removed first, so the zip is written fresh.
                        System.IO.File.Delete(m_rvtConvertRequest.RvtConvertCommand.Bimzip2FileFullPath);
                    }

                    // The working folder is a GUID-named sibling of the target file; for example,
                    // a target at out\a.bimzip2 gives out\<guid>.
                    tempFolder = System.IO.Path.GetDirectoryName(m_rvtConvertRequest.RvtConvertCommand
                                     .Bimzip2FileFullPath) +
                                 "\\" +
                                 Guid.NewGuid().ToString();

                    if (!System.IO.Directory.Exists(tempFolder))
                        System.IO.Directory.CreateDirectory(tempFolder);
                }
                catch (Exception e)
                {
                    m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CommandError,
                        "创建目标目录失败:" + e.Message);
                    return;
                }


                //导出2D数据
                string view2dPath = Path.Combine(tempFolder, "planview");

                if (!System.IO.Directory.Exists(view2dPath))
                    System.IO.Directory.CreateDirectory(view2dPath);

                // exportFileInfos and colorDictionary are filled by the 2D export and then handed
                // to the 3D export data object.
                System.Collections.Generic.List<ExportFileInfo> exportFileInfos = new System.Collections.Generic
                    .List<ExportFileInfo>();
                Dictionary<int, RoomColor> colorDictionary = new Dictionary<int, RoomColor>();
                try
                {
                    //导出CAD图纸
                    if (exportSettings.IsExportView2D)
                    {
                        //导出2D图纸为图片
                        View2DExport view2DExport = new View2DExport(true);
                        System.Collections.Generic.List<View2DInfo> sheets2DInfo =
                            view2DExport.ExportView2D(document, m_revit);
                        // Each 2D result file and its thumbnail are copied into planview and
                        // recorded with forward-slash relative paths; a missing file leaves its
                        // path null, but the entry is still added.
                        foreach (View2DInfo view2DInfo in sheets2DInfo)
                        {
                            ExportFileInfo exportFileInfo = new ExportFileInfo();
                            if (System.IO.File.Exists(view2DInfo.FileFullPath))
                            {
                                System.IO.File.Copy(view2DInfo.FileFullPath,
                                    System.IO.Path.Combine(view2dPath, System.IO.Path.GetFileName(view2DInfo.FileFullPath))
                                );
                                exportFileInfo.FilePath = "planview/" + Path.GetFileName(view2DInfo.FileFullPath);
                            }

                            if (System.IO.File.Exists(view2DInfo.Thumbnail))
                            {
                                System.IO.File.Copy(view2DInfo.Thumbnail,
                                    System.IO.Path.Combine(view2dPath, System.IO.Path.GetFileName(view2DInfo.Thumbnail)));
                                exportFileInfo.Thumbnail = "planview/" + Path.GetFileName(view2DInfo.Thumbnail);
                            }

                            exportFileInfo.Name = view2DInfo.name;
                            exportFileInfo.FileType = view2DInfo.exportFileType;

                            exportFileInfos.Add(exportFileInfo);
                            // Room colours are merged per level element id: a later view on the
                            // same level appends its colour list to the RoomColor object of the
                            // first view stored for that level.
                            if (null != view2DInfo.roomColor)
                            {
                                if (colorDictionary.ContainsKey(view2DInfo.levelElementId))
                                {
                                    colorDictionary[view2DInfo.levelElementId].ColorList
                                        .AddRange(view2DInfo.roomColor.ColorList);
                                }
                                else
                                {
                                    colorDictionary.Add(view2DInfo.levelElementId, view2DInfo.roomColor);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A 2D export failure is reported as Abort but does not stop the 3D export,
                    // which runs with whatever entries were collected.
                    m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.Abort, "导出图纸失败:" + e.Message);
                }

                try
                {
                    // The category list is read from a mapping file beside the add-in assembly; if
                    // that file is missing, null is handed to ExportIXNERIAData.
                    m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.BeginRevitExport);

                    //获取模型数据
                    string title = Path.GetFileNameWithoutExtension(m_rvtConvertRequest.RvtConvertCommand
                        .Bimzip2FileFullPath);

                    //获取类型库信息
                    System.Collections.Generic.List<CategoryInfo> categoryInfos =
                        CategoryInfo.LoadFromXml(
                            System.IO.Path.Combine(
                                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                StringDefine.MAPPING_FILE_NAME));

                    using CustomExporter exporter = new CustomExporter(document,
                        new ExportIXNERIAData(document, view3D, tempFolder, categoryInfos, title, exportFileInfos,
                            new ConvertStateListen(m_rvtConvertRequest), colorDictionary) {Settings = exportSettings});
                    // With IncludeGeometricObjects off, the context is not called for curves and
                    // other non-mesh geometry objects; with ShouldStopOnError off, an element that
                    // fails does not end the export.
                    exporter.IncludeGeometricObjects = false;
                    exporter.ShouldStopOnError = false;
                    // Exports the temporary 3D view through ExportIXNERIAData, which was given
                    // tempFolder; ConvertStateListen relays its messages as ConvertingToBimzip2
                    // notices.
                    exporter.Export(view3D);
                    m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.ConvertedToBimzip2);
                }
                catch (Exception e)
                {
                    //转换出了错 删除导出文件
                    if (System.IO.Directory.Exists(tempFolder))
                    {
                        // A failed export deletes the working folder and returns, so no zip is
                        // produced.
                        System.IO.Directory.Delete(tempFolder, true);
                    }

                    m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CommandError,
                        "导出过程失败:" + e.Message);
                    return;
                }


                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.Compressing);
                // The progress callback ignores every event, so only the start and end of
                // compression are reported.
                ProgressHandler progressHandler = delegate(object sender, ProgressEventArgs e)
                {
                };

                // Zips the whole working folder to the target path, passing a 10-second TimeSpan
                // to ZipUtil.
                ZipUtil.ZipFile(tempFolder, m_rvtConvertRequest.RvtConvertCommand.Bimzip2FileFullPath, progressHandler,
                    new TimeSpan(0, 0, 10));
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.Compressed);
            }
            catch (Exception e)
            {
                m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CommandError,
                    "转换过程异常失败:" + e.Message);
                return;
            }
            finally
            {
                // Once the folder has been named, it is removed on every exit, whether the
                // conversion succeeded or failed, leaving only the zip.
                if (!string.IsNullOrEmpty(tempFolder))
                {
                    if (System.IO.Directory.Exists(tempFolder))
                    {
                        System.IO.Directory.Delete(tempFolder, true);
                    }
                }
            }

            // SuccessComplete is sent only when no catch returned earlier.
            m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.SuccessComplete);
        }
    }
}
