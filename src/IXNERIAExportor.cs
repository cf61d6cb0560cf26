/*
 * Exports a Revit document's active 3D view into a zip package and reports progress through a
 * shared progress window. A caller checks CanExport and builds settings, either from the settings
 * JSON with fixed defaults or through the settings dialog. It then calls DoExport, Finish and
 * Cleanup in that order. DoExport stages files in a fresh GUID-named folder under the output path
 * and can gather 2D views from View2DExport. It runs Revit's CustomExporter with an
 * ExportIXNERIAData context, zips the folder unless the user cancelled, and deletes the folder.
 * The duplicate-id count found during DoExport is kept in a field for Finish to report.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ICSharpCode.SharpZipLib.Core;
using Revit2019.Model;
using Revit2019.RevitConvert;
using Revit2019.UI;
using Revit2019.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Revit2019
{
    public class IXNERIAExportor
    {

        private string _pluginFolder;

        private Document _document;

        /// <summary>
        /// One window per exporter: DoExport shows it, the export context and zip callback write
        /// messages to it, Finish marks it done and Cleanup closes it.
        /// </summary>
        private ProgressForm _progressForm;

        /// <summary>
        /// Captured once at construction; null when the view active then was not 3D, which makes
        /// DoExport stop with a message.
        /// </summary>
        private View3D _activeView3D;
        private UIApplication _uiApplication;
        /// <summary>
        /// Set by DoExport from the export context and read only by Finish.
        /// </summary>
        private int sameCount = 0;

        public IXNERIAExportor(Document doc, UIApplication uiApplication)
        {
            _document = doc;
            _pluginFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _activeView3D = doc.ActiveView as View3D;
            _progressForm = new ProgressForm();
            _uiApplication = uiApplication;
        }

        public bool CanExport()
        {
            if (!(_document.ActiveView is View3D))
            {
                CommonTools.ShowMessage("请在三维视图下导出工程！");
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Fixed values replace user choices: detail level 8, no type properties, no shared
        /// coordinates, shared family instances.
        /// </summary>
        public ExportSettings GetDefaultExportSettings()
        {
            var documentDataList = GetDefaultOutputSettings();
            ExportSettings exportSettings = JsonUtil.ReadJsonFile<ExportSettings>(Path.Combine(_pluginFolder, StringDefine.EXPORT_SETTINGS
                ));
            // The file's ScaleFactor multiplies the feet-to-millimetre 304.8, so a stored 1
            // becomes 304.8 and a stored 0.001 gives 0.3048.
            exportSettings.ScaleFactor *= ClassExtension.ScaleFactor;
            exportSettings.LevelOfDetail = 8;
            exportSettings.IsExportTypeProperty = false;
            exportSettings.IsSharedCoordinate = false;
            exportSettings.IsSharedFamilyInstance = true;
            // Indexes follow GetDefaultOutputSettings: for C:\Models\Tower.rvt these are
            // C:\Models, Tower.zip and Tower.rvt.
            exportSettings.OutputPath = documentDataList.ElementAt(0);
            exportSettings.FileName = documentDataList.ElementAt(1);
            exportSettings.RevitFileName = documentDataList.ElementAt(2);
            return exportSettings;
        }
        
        /// <summary>
        /// Returns null unless the dialog is confirmed with OK; an empty argument falls back to the
        /// document's folder or zip name.
        /// </summary>
        public ExportSettings GetExportSettingsFromForm(string filePath = "", string fileName = "", bool isShowFilePathBtn = true)
        {
            var documentDataList = GetDefaultOutputSettings();
            var hwnd = GetWindowHandle();
            var settingsForm = new SettingsForm();
            settingsForm.FilePath = string.IsNullOrEmpty(filePath) ? documentDataList.ElementAt(0) : filePath;
            // A caller-supplied name gets .zip appended, so Tower becomes Tower.zip; the default
            // already ends in .zip.
            settingsForm.FileName = string.IsNullOrEmpty(fileName) ? documentDataList.ElementAt(1) : fileName + ".zip";
            settingsForm.StartPosition = FormStartPosition.CenterScreen;
            settingsForm.IsShowFilePathBtn = isShowFilePathBtn;
            var result = settingsForm.ShowDialog(new JtWindowHandle(hwnd));
            if (result != DialogResult.OK)
            {
                return null;
            }
            ExportSettings exportSettings = null;
            // Without a settings file, a fresh ExportSettings is used with ScaleFactor 304.8, the
            // same as a stored factor of 1.
            if (File.Exists(Path.Combine(_pluginFolder, StringDefine.EXPORT_SETTINGS)))
            {
                exportSettings = JsonUtil.ReadJsonFile<ExportSettings>(Path.Combine(_pluginFolder, StringDefine.EXPORT_SETTINGS));
                exportSettings.ScaleFactor *= ClassExtension.ScaleFactor;
            }
            if (exportSettings == null)
            {
                exportSettings = new ExportSettings();
                exportSettings.ScaleFactor = ClassExtension.ScaleFactor;
            }

            exportSettings.LevelOfDetail = settingsForm.LevelOfDetail;
            exportSettings.IsExportTypeProperty = settingsForm.IsExportTypeProperty;
            exportSettings.IsSharedCoordinate = settingsForm.IsSharedCoordinate;
            exportSettings.IsExportSpace = settingsForm.IsExportSpace;
            exportSettings.IsSharedFamilyInstance = settingsForm.IsShareFamilyInstance;
            exportSettings.OutputPath = settingsForm.FilePath;
            exportSettings.FileName = settingsForm.FileName;

            // The Revit file name always comes from the document, not from the dialog.
            exportSettings.RevitFileName = documentDataList.ElementAt(2);
            return exportSettings;


        }

        public void DoExport(ExportSettings exportSettings, IConvertCallBack convertCallBack = null)
        {
            // The view captured at construction decides this, not the view active now.
            if (_activeView3D == null)
            {
                CommonTools.ShowMessage("请在三维视图下导出工程！");
                return;
            }
            var hwnd = GetWindowHandle();
            // The progress window runs modally on a separate task so this method carries on; it is
            // then updated through SetMessage and checked through IsCancel.
            new Task(() =>
            {
                _progressForm.StartPosition = FormStartPosition.CenterScreen;
                _progressForm.ShowDialog(new JtWindowHandle(hwnd));
            }).Start();

            // The staging folder sits beside the zip and is named by a new GUID, so no folder of
            // the user's is taken for it.
            string tempDir = Path.Combine(exportSettings.OutputPath, Guid.NewGuid().ToString());
            string IXNERIAFilePath = Path.Combine(exportSettings.OutputPath, exportSettings.FileName);


            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            // Copied 2D files are referenced in the package by the relative path planview/<name>.
            string planViewDir = Path.Combine(tempDir, "planview");
            if (!Directory.Exists(planViewDir))
            {
                Directory.CreateDirectory(planViewDir);
            }
          
            List<ExportFileInfo> exportFiles = new List<ExportFileInfo>();
            Dictionary<int, RoomColor> colorDic = new Dictionary<int, RoomColor>();
            if (exportSettings.IsExportView2D)
            {
               
                // A failure in 2D export is shown to the user, and the package is still produced
                // with whatever views were collected first.
                try
                {
                    View2DExport view2DExport = new View2DExport(false);
                    foreach (View2DInfo view2DInfo in view2DExport.ExportView2D(_document, _uiApplication))
                    {
                        ExportFileInfo exportFileInfo = new ExportFileInfo();
                        if (System.IO.File.Exists(view2DInfo.FileFullPath))
                        {
                            // File.Copy does not overwrite, so if two views produce the same file
                            // name the second copy throws, which ends the whole loop through the
                            // catch below.
                            System.IO.File.Copy(view2DInfo.FileFullPath, Path.Combine(planViewDir, Path.GetFileName(view2DInfo.FileFullPath)));
                            exportFileInfo.FilePath = string.Format("planview/{0}", Path.GetFileName(view2DInfo.FileFullPath));
                        }
                        if (System.IO.File.Exists(view2DInfo.Thumbnail))
                        {
                            System.IO.File.Copy(view2DInfo.Thumbnail, Path.Combine(planViewDir, Path.GetFileName(view2DInfo.Thumbnail)));
                            exportFileInfo.Thumbnail = string.Format("planview/{0}", Path.GetFileName(view2DInfo.Thumbnail));
                        }

                        exportFileInfo.Name = view2DInfo.name;
                        exportFileInfo.FileType = view2DInfo.exportFileType;
                        exportFiles.Add(exportFileInfo);
                        // Room colours are merged per level id: two floor plans on the same level
                        // with three colours each leave one RoomColor holding six, the first
                        // view's object being extended.
                        if (view2DInfo.roomColor != null)
                        {
                            if (colorDic.ContainsKey(view2DInfo.levelElementId))
                            {
                                colorDic[view2DInfo.levelElementId].ColorList.AddRange(view2DInfo.roomColor.ColorList);
                            }
                            else
                            {
                                colorDic.Add(view2DInfo.levelElementId, view2DInfo.roomColor);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    CommonTools.ShowMessage("导出图纸失败:" + e.Message);
                }
            }
           
            List<CategoryInfo> categoryInfos = CategoryInfo.LoadFromXml(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringDefine.MAPPING_FILE_NAME));

            // The context receives the zip name without extension, the collected 2D file list, the
            // per-level colours and the progress window.
            ExportIXNERIAData Exporter = new ExportIXNERIAData(_document, _activeView3D, tempDir, categoryInfos, Path.GetFileNameWithoutExtension(IXNERIAFilePath), exportFiles, _progressForm, colorDic);
            Exporter.Settings = exportSettings;
            using CustomExporter customExporter = new CustomExporter(_document, Exporter);
            // With IncludeGeometricObjects false Revit does not pass curves and similar non-mesh
            // geometry to the context, and with ShouldStopOnError false an error on one element
            // does not end the export.
            customExporter.IncludeGeometricObjects = false;
            customExporter.ShouldStopOnError = false;
            customExporter.Export(_activeView3D);

            // A cancelled export writes no zip, but the staging folder is still removed below.
            if (!_progressForm.IsCancel)
            {
                _progressForm.SetMessage("压缩文件中");

                ProgressHandler progressHandler = new ProgressHandler((object sender, ProgressEventArgs e) =>
                {
                    _progressForm.SetMessage(e.Name);
                });
                // Read before zipping so Finish can report how many elements had their ids
                // reassigned.
                sameCount = Exporter.GetSameElementCount();
                // Each entry name reported by the zip routine is shown as the current message.
                ZipUtil.ZipFile(tempDir, IXNERIAFilePath, progressHandler);

                _progressForm.SetMessage("压缩完成");

                _progressForm.SetMessage("删除临时文件夹");
            }
            // Only reached when nothing above threw; an exception leaves the staging folder on
            // disk.
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
        }

        /// <summary>
        /// Reports a nonzero duplicate count from the last DoExport in a message box; zero shows
        /// nothing.
        /// </summary>
        public void Finish()
        {
            _progressForm.SetMessage("导出完成");
            _progressForm.ExportFinish();
            if (sameCount > 0)
            {
                CommonTools.ShowMessage($"一共有{sameCount}个构件ID相同，插件对相同ID构件的ID进行了重新分配。");
            }
        }

        public void ResetProgressForm(int max, string message)
        {

            _progressForm.SetMessage(message);
        }

        public void SetProgressFormProgress(int progress, string message)
        {
            _progressForm.SetMessage(message);
        }

        public void SetProgressFormMessage(string message)
        {
            _progressForm.SetMessage(message);
        }

        /// <summary>
        /// Closes the progress window; call after Finish.
        /// </summary>
        public void Cleanup()
        {
            _progressForm.Close();
        }

        /// <summary>
        /// Yields the folder, the zip name and the Revit file name, in that order. An unsaved
        /// document has an empty PathName, so its Title is used, which gives an empty folder; a
        /// name that Path rejects also leaves the folder empty through the catch.
        /// </summary>
        private List<string> GetDefaultOutputSettings()
        {
            string projectFilePath = "";
            string projectFileName = _document.PathName;

            if (String.IsNullOrEmpty(projectFileName))
                projectFileName = _document.Title;

            try
            {
                projectFilePath = Path.GetDirectoryName(projectFileName);
            }
            catch (Exception)
            { }

            return new List<string>(2)
            {
                projectFilePath,
                Path.GetFileNameWithoutExtension(projectFileName) + ".zip",
                Path.GetFileName(projectFileName)
            };
        }

        /// <summary>
        /// Handle of this process's main window, passed to the dialogs as their owner.
        /// </summary>
        private IntPtr GetWindowHandle()
        {
            return Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
