/*
 * Tests the add-in's ribbon setup. OnStartup must succeed and create exactly one tab, one panel
 * and one push button, with default names or names taken from exportuisettings.json next to the
 * add-in's assembly. The assembly-level attribute turns off parallel runs for every test in the
 * assembly, so tests that share the service singleton, that settings file or Console.Out never
 * overlap.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Revit2019.Tests
{
    public class StartupTests
    {
        private static PushButton StartUp(UIControlledApplication application)
        {
            Assert.Equal(Result.Succeeded, new IXNERIAExportPanel().OnStartup(application));
            // The nested Assert.Single calls fail if OnStartup adds more than one panel or more
            // than one item on it.
            return (PushButton)Assert.Single(Assert.Single(application.RibbonPanels).GetItems());
        }

        [Fact]
        public void OnStartup_MakesTabPanelAndButtonWithDefaultNames()
        {
            UIControlledApplication application = new UIControlledApplication(new Application());
            PushButton button = StartUp(application);

            Assert.Equal("IXNERIA", Assert.Single(application.RibbonTabs));
            Assert.Equal("IXNERIA", application.RibbonPanels[0].Name);
            Assert.Equal("导出数据", button.ItemText);
            Assert.Equal("Revit2019.RevitIXNERIAExport", button.ClassName);
            // The button must point at the same assembly file the command type is loaded from,
            // which the reflection in Revit.PressExportButton relies on.
            Assert.Equal(typeof(RevitIXNERIAExport).Assembly.Location, button.AssemblyName);
        }

        [Fact]
        public void OnStartup_TakesNamesFromUISettingsBesideTheAddIn()
        {
            string settingsPath = Path.Combine(Path.GetDirectoryName(typeof(RevitIXNERIAExport).Assembly.Location), "exportuisettings.json");
            // The file is written where the add-in reads it, beside its assembly, and deleted in
            // finally so that later tests see the default names again.
            File.WriteAllText(settingsPath, "{\"RibbonTabName\":\"模型导出\",\"ExportPushButtonName\":\"导出\"}");
            try
            {
                UIControlledApplication application = new UIControlledApplication(new Application());
                PushButton button = StartUp(application);

                Assert.Equal("模型导出", application.RibbonTabs.Single());
                Assert.Equal("模型导出", application.RibbonPanels[0].Name);
                Assert.Equal("导出", button.ItemText);
            }
            finally
            {
                File.Delete(settingsPath);
            }
        }
    }
}
