/*
 * Registers the Revit add-in: at startup it builds a ribbon tab with one push button and hooks two
 * application events. After Revit finishes initializing, a conversion service singleton is started
 * if the user-level environment variable RevitConvertSockePort holds a positive port. From then on
 * each Idling event polls that service, and shutdown stops it. The button runs the command class
 * Revit2019.RevitIXNERIAExport from this same assembly.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Revit2019.RvtConvertServer;
using Revit2019.Util;
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Revit2019
{
    public class IXNERIAExportPanel : IExternalApplication
    {
        /// <summary>
        /// Full path of this add-in's assembly, given to the push button so Revit can load the
        /// command class from it.
        /// </summary>
        string path = Assembly.GetExecutingAssembly().Location;
        public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication application)
        {

            RvtConvertService.GetInstance().StopService();
            return Result.Succeeded;
        }

        public Autodesk.Revit.UI.Result OnStartup(UIControlledApplication application)
        {
            // The service is started from this event rather than here because the event's sender
            // supplies the Application object the service is built from.
            application.ControlledApplication.ApplicationInitialized += ControlledApplication_ApplicationInitialized;
            application.Idling += Application_Idling;
            CreateRibbonTab(application);
            return Result.Succeeded;
        }

        private void CreateRibbonTab(UIControlledApplication uiControlledApplication)
        {
            // Null when the settings file is absent from the plugin folder; the built-in tab and
            // button captions are then used.
            ExportUISettings exportUISettings = GetExportUISettings();
            if (exportUISettings == null)
            {
                exportUISettings = new ExportUISettings();
                exportUISettings.RibbonTabName = "IXNERIA";
                exportUISettings.ExportPushButtonName = "导出数据";
            }
            uiControlledApplication.CreateRibbonTab(exportUISettings.RibbonTabName);
            RibbonPanel ribbonPanel = uiControlledApplication.CreateRibbonPanel(exportUISettings.RibbonTabName, exportUISettings.RibbonTabName);
            PushButtonData buttonData = new PushButtonData("exportData", exportUISettings.ExportPushButtonName, path, "Revit2019.RevitIXNERIAExport");
            PushButton pushButton = ribbonPanel.AddItem(buttonData) as PushButton;
        }

        private ExportUISettings GetExportUISettings()
        {
            string pluginFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!System.IO.File.Exists(Path.Combine(pluginFolder, StringDefine.EXPORT_UI_SETTINGS)))
                return null;
            return JsonUtil.ReadJsonFile<ExportUISettings>(Path.Combine(pluginFolder, StringDefine.EXPORT_UI_SETTINGS));
        }

        private void ControlledApplication_ApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            int port = 0;
            // Read from the user scope only; a missing, non-numeric, zero or negative value leaves
            // the service unstarted, while "8080" starts it on port 8080.
            if (int.TryParse(Environment.GetEnvironmentVariable("RevitConvertSockePort", EnvironmentVariableTarget.User), out port)
                && port > 0)
            {
                UIApplication uiApplication = new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application);
                RvtConvertService.GetInstance().StartService(uiApplication, port);
            }
        }
        private void Application_Idling(object sender, IdlingEventArgs e)
        {
            RvtConvertService.GetInstance().PollEvents();
            // The 10 ms sleep throttles polling, and SetRaiseWithoutDelay asks Revit to raise
            // Idling again at once, so the service keeps being polled even with no user activity.
            Thread.Sleep(10);
            e.SetRaiseWithoutDelay();
        }
    }
}
