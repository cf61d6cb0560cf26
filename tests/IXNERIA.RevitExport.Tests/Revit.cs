/*
 * Test helpers that drive the export add-in in two ways against a private copy of the model files,
 * then read back the zip it produces. CopyModels makes a temporary folder and can rewrite its
 * model.json, and Open loads that file as the active document. PressExportButton goes through
 * ribbon startup and the button's command, using a timer to answer the settings dialog. Export
 * calls the exporter directly instead. Both paths run through Printed, which swaps Console.Out for
 * a StringWriter and then waits for open forms to close. Package loads every zip entry into
 * memory, so assertions can parse the JSON entries by name.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Revit2019.UI;
using Revit2019.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Revit2019.Tests
{
    /// <summary>
    /// Runs the add-in the way the stand-in Revit does, on a fresh copy of the test models.
    /// </summary>
    internal static class Revit
    {
        /// <summary>
        /// Resolved from the directory of the test assembly, so it depends on where the assembly is
        /// loaded from, not on the working directory.
        /// </summary>
        private static readonly string ModelsFolder = Path.Combine(Path.GetDirectoryName(typeof(Revit).Assembly.Location), "Models");

        /// <summary>
        /// A new folder holding the test models, model.json changed by edit.
        /// </summary>
        public static string CopyModels(Action<JObject> edit = null)
        {
            // A GUID in "N" format (32 hex digits, no dashes) gives each call its own folder, so
            // copies never collide; nothing here deletes these folders afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "ixneria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Only top-level files are copied; subfolders of Models are not.
            foreach (string file in Directory.GetFiles(ModelsFolder))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // model.json must be among the copied files or ReadAllText throws. The file is parsed
            // and written back even when edit is null, so every copy is re-serialized by
            // JObject.ToString.
            JObject model = JObject.Parse(File.ReadAllText(Path.Combine(folder, "model.json")));
            edit?.Invoke(model);
            File.WriteAllText(Path.Combine(folder, "model.json"), model.ToString());
            return folder;
        }

        public static UIApplication Open(string folder)
        {
            // Each call builds a new Application and UIApplication, so the document opened here
            // shares no host state with earlier calls.
            UIApplication uiApplication = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            uiApplication.OpenAndActivateDocument(Path.Combine(folder, "model.json"));
            return uiApplication;
        }

        /// <summary>
        /// OnStartup, then the ribbon button's command run on the active document; the settings
        /// dialog is answered by answer (null: 取消). Returns what the task dialogs printed.
        /// </summary>
        public static string PressExportButton(UIApplication uiApplication, Action<SettingsForm> answer, out Result result)
        {
            // OnStartup runs on a fresh UIControlledApplication over the same Application, so the
            // ribbon built here belongs to this call alone.
            UIControlledApplication controlledApplication = new UIControlledApplication(uiApplication.Application);
            new IXNERIAExportPanel().OnStartup(controlledApplication);
            // Takes the first item of the first panel; the startup tests require that to be the
            // add-in's single button.
            PushButton button = (PushButton)controlledApplication.RibbonPanels[0].GetItems()[0];
            // The command is created by reflection from the button's assembly path and class name,
            // so a wrong name on the button makes this line fail.
            IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);

            // The timer must be running before Execute, because the settings dialog blocks the
            // command. A Windows Forms timer ticks through the message loop that the modal dialog
            // runs, polling every 50 ms until a visible SettingsForm appears.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                SettingsForm form = Application.OpenForms.OfType<SettingsForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                // Stopping before the click keeps a later tick from pressing a button a second
                // time while the form closes.
                timer.Stop();
                // answer may change the form's fields first. When answer is null the dialog is
                // cancelled through CancelButton; otherwise AcceptButton confirms it.
                answer?.Invoke(form);
                (answer == null ? form.CancelButton : form.AcceptButton).PerformClick();
            };
            timer.Start();
            // The timer is disposed only after Execute returns, so it stays alive for as long as
            // the dialog can be open.
            using (timer)
            {
                return Printed(() =>
                {
                    // Execute's message is passed by ref and then dropped; only the Result and the
                    // printed text reach the caller.
                    string message = "";
                    return command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                }, out result);
            }
        }

        /// <summary>
        /// The service's path through the exporter: the default settings, changed by set.
        /// </summary>
        public static Package Export(string folder, Action<ExportSettings> set = null)
        {
            // Skips the ribbon and the settings dialog and builds the exporter directly on the
            // opened active document.
            UIApplication uiApplication = Open(folder);
            IXNERIAExportor exportor = new IXNERIAExportor(uiApplication.ActiveUIDocument.Document, uiApplication);
            ExportSettings settings = exportor.GetDefaultExportSettings();
            set?.Invoke(settings);
            // Finish runs inside the capture right after DoExport, so anything either prints ends
            // up in Package.Printed; the dummy int result is discarded.
            string printed = Printed(() =>
            {
                exportor.DoExport(settings);
                exportor.Finish();
                return 0;
            }, out int _);
            // The zip is expected at OutputPath combined with FileName; Package opens it at once,
            // so an export that wrote no file throws here.
            return new Package(Path.Combine(settings.OutputPath, settings.FileName)) { Printed = printed };
        }

        /// <summary>
        /// Runs action capturing standard output, then waits for the progress dialog, which closes
        /// on its own thread.
        /// </summary>
        private static string Printed<T>(Func<T> action, out T result)
        {
            // The original writer is restored in finally. If action throws, Console.Out is still
            // reset and the exception propagates, skipping the wait below.
            TextWriter output = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                result = action();
            }
            finally
            {
                Console.SetOut(output);
            }
            // Waits at most 100 × 50 ms = 5 seconds for every open form to close, then returns
            // regardless of whether forms are still open.
            for (int i = 0; i < 100 && Application.OpenForms.Count > 0; i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            return printed.ToString();
        }
    }

    /// <summary>
    /// The entries of an exported zip.
    /// </summary>
    internal class Package
    {
        /// <summary>
        /// Keyed by FullName, so entries under model/ keep that prefix. If the zip holds two
        /// entries with one name, only the last one's bytes are kept.
        /// </summary>
        public Dictionary<string, byte[]> Entries { get; } = new Dictionary<string, byte[]>();
        public string Printed { get; set; }

        public Package(string zipPath)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    using (MemoryStream bytes = new MemoryStream())
                    {
                        // Each entry is copied fully into memory while the archive is open, so the
                        // Package stays usable after the zip file is closed.
                        entry.Open().CopyTo(bytes);
                        Entries[entry.FullName] = bytes.ToArray();
                    }
                }
            }
        }

        public JToken Json(string name)
        {
            // Entries are decoded as UTF-8; an unknown name throws KeyNotFoundException from the
            // dictionary.
            return JToken.Parse(System.Text.Encoding.UTF8.GetString(Entries[name]));
        }

        /// <summary>
        /// The model/ array file's records.
        /// </summary>
        public List<JObject> Records(string name)
        {
            // Throws InvalidCastException if the entry is not a JSON array or holds items that are
            // not objects.
            return ((JArray)Json("model/" + name)).Cast<JObject>().ToList();
        }

        public JObject Element(int id)
        {
            // Single throws unless exactly one record in element_1.json has this Id.
            return Records("element_1.json").Single(e => (int)e["Id"] == id);
        }

        public List<JObject> Geometries(int elementId)
        {
            // Returns an empty list when no geometry record refers to this element.
            return Records("geometry_1.json").Where(g => (int)g["ElementId"] == elementId).ToList();
        }
    }
}
