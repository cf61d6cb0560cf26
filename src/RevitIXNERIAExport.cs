/*
 * Runs an export of the active document as a Revit external command with manual transactions. It
 * builds the exporter and returns Failed if the exporter cannot export, if the active view is not
 * 3D, or if the settings form returns null. Otherwise it exports and then calls Finish. Any
 * exception triggers Cleanup on an exporter that was created, then is rethrown.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.IO.Compression;

namespace Revit2019
{
    [Transaction(TransactionMode.Manual)]
    public class RevitIXNERIAExport : IExternalCommand
    {
        /// <summary>
        /// Overwritten on every run before the 3D check, so it is null after a run whose active
        /// view was not 3D.
        /// </summary>
        public static Autodesk.Revit.DB.View3D currentview3d;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Autodesk.Revit.DB.Document document = commandData.Application.ActiveUIDocument.Document;
            IXNERIAExportor exoportor = null;
            UIApplication uiapp1 = commandData.Application;
            try
            {
                exoportor = new IXNERIAExportor(document, uiapp1);
                if (!exoportor.CanExport())
                {
                    return Result.Failed;
                }

                currentview3d = document.ActiveView as Autodesk.Revit.DB.View3D;

                if (currentview3d == null)
                {
                    return Result.Failed;
                }


                Revit2019.Util.ExportSettings setting = exoportor.GetExportSettingsFromForm("", "", true);


                // 저장할 취소를 한 경우이거나 문제가 있어, setting이 null이 있는 경우
                if (setting == null)
                {
                    return Result.Failed;
                }

                exoportor.DoExport(setting, null);
                exoportor.Finish();
            }
            catch (Exception ex)
            {
                if (exoportor != null)
                {
                    exoportor.Cleanup();
                }
                throw ex;
            }

            return Result.Succeeded;
        }
    }
}
