/*
 * Shows a message text in a Revit task dialog under a fixed title, with an empty main instruction.
 */
using Autodesk.Revit.DB;

namespace Revit2019.Util
{
    public class CommonTools
    {
        public static void ShowMessage(string message)
        {

            Autodesk.Revit.UI.TaskDialog taskDialog = new Autodesk.Revit.UI.TaskDialog("ZBIM导出插件");
            taskDialog.Title = "ZBIM导出插件";
            taskDialog.TitleAutoPrefix = true;
            taskDialog.MainInstruction = "";
            taskDialog.MainContent = message;

            taskDialog.Show();
        }
    }
}
