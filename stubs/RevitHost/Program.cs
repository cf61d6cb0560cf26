// Stand-in for the Revit process: it is not Revit, and does Revit's part and no more. It reads the
// manifest IXNERIA.addin beside it, loads the assembly it names, creates its application class,
// calls OnStartup with a stand-in UIControlledApplication, prints the ribbon and raises
// ApplicationInitialized.
//   RevitHost.exe MODEL.json     export mode: opens the model as the active document, presses the
//                                ribbon button (creates the button's class from its assembly and
//                                calls Execute) and prints the Result.
//   RevitHost.exe --serve PORT   serve mode: the add-in's ApplicationInitialized handler reads the
//                                port from the user environment, which Mono never has, so the host
//                                makes the call the handler would make,
//                                RvtConvertService.GetInstance().StartService(new UIApplication(app), port),
//                                then raises Idling until the server has gone (the service's private
//                                peer field, read by reflection, is cleared) or a time limit passes.
// Both end with OnShutdown.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace RevitHost
{
    public static class Program
    {
        private const int ServeSeconds = 120;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1 || (args[0] == "--serve" && args.Length < 2))
            {
                Console.Error.WriteLine("usage: RevitHost.exe MODEL.json | RevitHost.exe --serve PORT");
                return 2;
            }
            string manifestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IXNERIA.addin");
            XElement addIn = XDocument.Load(manifestPath).Root.Element("AddIn");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(manifestPath), addIn.Element("Assembly").Value));
            IExternalApplication externalApplication = (IExternalApplication)assembly.CreateInstance(addIn.Element("FullClassName").Value);

            Application application = new Application();
            UIControlledApplication controlledApplication = new UIControlledApplication(application);
            Console.WriteLine("OnStartup: " + externalApplication.OnStartup(controlledApplication));
            foreach (RibbonPanel panel in controlledApplication.RibbonPanels)
            {
                foreach (PushButton button in panel.GetItems().OfType<PushButton>())
                {
                    Console.WriteLine("Ribbon: {0} / {1} / {2} -> {3}", panel.TabName, panel.Name, button.ItemText, button.ClassName);
                }
            }
            controlledApplication.ControlledApplication.RaiseApplicationInitialized();

            int exitCode = args[0] == "--serve"
                ? Serve(assembly, application, controlledApplication, int.Parse(args[1]))
                : Export(application, controlledApplication, args[0]);
            Console.WriteLine("OnShutdown: " + externalApplication.OnShutdown(controlledApplication));
            return exitCode;
        }

        private static int Export(Application application, UIControlledApplication controlledApplication, string modelPath)
        {
            UIApplication uiApplication = new UIApplication(application);
            uiApplication.OpenAndActivateDocument(modelPath);
            PushButton button = controlledApplication.RibbonPanels.SelectMany(p => p.GetItems()).OfType<PushButton>().First();
            IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
            string message = "";
            Result result;
            try
            {
                result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            }
            catch (Exception e)
            {
                // Revit reports a command's exception and counts the command as failed.
                Console.WriteLine(e);
                result = Result.Failed;
            }
            // The progress dialog closes on its own thread; Revit would go on running meanwhile.
            for (int i = 0; i < 50 && System.Windows.Forms.Application.OpenForms.Count > 0; i++)
            {
                Thread.Sleep(100);
            }
            Console.WriteLine("Result: " + result);
            return result == Result.Succeeded ? 0 : 1;
        }

        private static int Serve(Assembly assembly, Application application, UIControlledApplication controlledApplication, int port)
        {
            Type serviceType = assembly.GetType("Revit2019.RvtConvertServer.RvtConvertService");
            object service = serviceType.GetMethod("GetInstance").Invoke(null, null);
            serviceType.GetMethod("StartService").Invoke(service, new object[] { new UIApplication(application), port });
            // The service's peer is set while the server is connected and cleared when it goes.
            FieldInfo worker = serviceType.GetField("worker", BindingFlags.Instance | BindingFlags.NonPublic);
            bool connected = false;
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed.TotalSeconds < ServeSeconds)
            {
                if (!controlledApplication.RaiseIdling())
                {
                    Thread.Sleep(100);
                }
                bool isConnected = worker.GetValue(service) != null;
                if (connected && !isConnected)
                {
                    Console.WriteLine("Server disconnected");
                    return 0;
                }
                connected = isConnected;
            }
            Console.WriteLine("Time limit reached");
            return 1;
        }
    }
}
