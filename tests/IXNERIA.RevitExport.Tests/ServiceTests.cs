/*
 * Tests the conversion service end to end against an in-process LiteNetLib server that plays the
 * conversion server. The server listens on a loopback port the OS picks and accepts peers that
 * present the key. It answers the add-in's RegisterCommand with a prepared ConvertCommand and
 * keeps every later message as a state report. Start runs OnStartup and starts the service on that
 * port. Run then alternates between raising Idling and polling the server's events, so both the
 * add-in's work and the server's callbacks happen on the test thread. Tests compare the reported
 * states with expected sequences and inspect the resulting bimzip2 through Package.
 */
using Autodesk.Revit.UI;
using LiteNetLib;
using Newtonsoft.Json;
using Revit2019.RevitCommand;
using Revit2019.RevitConvert;
using Revit2019.RvtConvertServer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace Revit2019.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Plays the conversion server: registers the add-in, sends it the command, collects the
        /// states it reports.
        /// </summary>
        private class Server
        {
            /// <summary>
            /// Listener events fire only inside PollEvents, so Register, States and Disconnected
            /// change only while Run is polling.
            /// </summary>
            private readonly NetManager _manager;
            public RegisterCommand Register { get; private set; }
            public List<NotifyConvertStateCommand> States { get; } = new List<NotifyConvertStateCommand>();
            public bool Disconnected { get; private set; }
            public int Port { get { return _manager.LocalPort; } }

            public Server(ConvertCommand command)
            {
                EventBasedNetListener listener = new EventBasedNetListener();
                // Connection requests that offer any other key are rejected.
                listener.ConnectionRequestEvent += request => request.AcceptIfKey("IXNERIASockePortKey");
                listener.PeerDisconnectedEvent += (peer, info) => Disconnected = true;
                listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
                {
                    string json = Encoding.UTF8.GetString(reader.RawData, reader.UserDataOffset, reader.UserDataSize);
                    // Each message is read once as BaseCommand only to learn its CommandType, then
                    // parsed again as the full command type.
                    if (JsonConvert.DeserializeObject<BaseCommand>(json).CommandType == RevitConvertCommandTypeEnum.RegisterCommand)
                    {
                        Register = JsonConvert.DeserializeObject<RegisterCommand>(json);
                        // The convert command goes back on the peer that registered, reliably and
                        // in order, once for each registration received.
                        peer.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(command)), DeliveryMethod.ReliableOrdered);
                    }
                    else
                    {
                        // Every message that is not a registration is treated as a state
                        // notification.
                        States.Add(JsonConvert.DeserializeObject<NotifyConvertStateCommand>(json));
                    }
                };
                _manager = new NetManager(listener);
                // Port 0 lets the OS choose a free port, which Port reads back; both the IPv4 and
                // the IPv6 loopback addresses are bound.
                _manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
            }

            /// <summary>
            /// Raises the host's Idling, as Revit does, and polls the server until done.
            /// </summary>
            public void Run(UIControlledApplication application, Func<bool> done)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                // The 60 second limit keeps a stalled service from hanging the test. On timeout
                // Run returns without error and leaves the failure to the assertions.
                while (!done() && stopwatch.Elapsed.TotalSeconds < 60)
                {
                    // Idling is raised before every poll, so the add-in gets a turn to act even
                    // when the server has nothing new to deliver.
                    application.RaiseIdling();
                    _manager.PollEvents();
                }
            }

            public void Stop()
            {
                _manager.Stop();
            }
        }

        /// <summary>
        /// OnStartup, then the service started on the server's port as the stand-in host starts it.
        /// </summary>
        private static UIControlledApplication Start(Server server, IXNERIAExportPanel panel)
        {
            UIApplication uiApplication = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            UIControlledApplication application = new UIControlledApplication(uiApplication.Application);
            panel.OnStartup(application);
            // GetInstance returns a shared service instance; the assembly attribute in
            // StartupTests.cs turns off parallel test runs, so two tests never start it at once.
            RvtConvertService.GetInstance().StartService(uiApplication, server.Port);
            return application;
        }

        /// <summary>
        /// The conversion until RevitConvertEnd, then OnShutdown.
        /// </summary>
        private static Server Convert(string rvtFile, string bimzip2File)
        {
            // ProjectID "p1" must come back on every state report, which the first test asserts.
            Server server = new Server(new ConvertCommand { ProjectID = "p1", RvtFileFullPath = rvtFile, Bimzip2FileFullPath = bimzip2File });
            IXNERIAExportPanel panel = new IXNERIAExportPanel();
            UIControlledApplication application = Start(server, panel);
            // Runs until a RevitConvertEnd state arrives or 60 seconds pass; shutdown and server
            // stop follow in either case.
            server.Run(application, () => server.States.Any(s => s.ConvertState == RevitConvertStateEnum.RevitConvertEnd));
            panel.OnShutdown(application);
            server.Stop();
            return server;
        }

        private static IEnumerable<string> Reported(Server server)
        {
            // Leaves out ConvertingToBimzip2 progress states so that sequences can be compared
            // exactly. Each remaining state becomes its name plus its message, trimmed so that an
            // empty message leaves just the name, for example "RevitConvertBegin".
            return server.States.Where(s => s.ConvertState != RevitConvertStateEnum.ConvertingToBimzip2).Select(s => (s.ConvertState + " " + s.Msg).Trim());
        }

        [Fact]
        public void ConvertCommand_TurnsTheModelIntoABimzip2()
        {
            string folder = Revit.CopyModels();
            string bimzip2File = Path.Combine(folder, "out", "model.bimzip2");
            // The output folder is created beforehand; the last assertion then requires it to hold
            // only the bimzip2 and no leftover files.
            Directory.CreateDirectory(Path.GetDirectoryName(bimzip2File));
            Server server = Convert(Path.Combine(folder, "model.json"), bimzip2File);

            Assert.Equal(RevitTypeEnum.Revit2019, server.Register.RevitVersionType);
            // The add-in runs inside the test process, so the process id it registers must equal
            // the test's own.
            Assert.Equal(Process.GetCurrentProcess().Id, server.Register.ProcessID);
            Assert.All(server.States, s => Assert.Equal("p1", s.ProjectID));
            // The exact order of reported states, including three CheckIngRvtFile messages about
            // the model's external links before the check passes.
            Assert.Equal(new[]
            {
                "RevitConvertBegin", "OpenIngRvtFile", "OpenedRvtFile", "CheckIngRvtFile", "CheckIngRvtFile 当前有外部链接文件:链接.rvt",
                "CheckIngRvtFile 当前有外部链接文件:底图.dwg", "CheckIngRvtFile 警告:外部链接文件将被忽略转换", "CheckedPassRvtFile",
                "Createing3DView", "Created3DView", "BeginRevitExport", "ConvertedToBimzip2", "Compressing", "Compressed",
                "SuccessComplete", "RevitConvertEnd"
            }, Reported(server));
            // Progress states are excluded from the sequence above, but at least one must carry
            // this message.
            Assert.Contains(server.States, s => s.ConvertState == RevitConvertStateEnum.ConvertingToBimzip2 && s.Msg == "导出构件中");

            Package package = new Package(bimzip2File);
            Assert.Contains(package.Records("property_1.json"), p => (bool)p["IsElementType"] && (int)p["ElementId"] == 41);
            // The single geometry of element 101 must have Transform values 10, 20 and 1 at
            // indices 12 to 14.
            Assert.Equal(new double[] { 10, 20, 1 }, package.Geometries(101).Single()["Transform"].Skip(12).Take(3).Select(v => (double)v));
            Assert.Empty(package.Records("spaceinfo.json"));
            Assert.Empty(package.Records("roominfo.json"));
            Assert.Equal(new[] { bimzip2File }, Directory.GetFileSystemEntries(Path.GetDirectoryName(bimzip2File)));
        }

        [Fact]
        public void ConvertCommand_WithoutPathsOrModel_ReportsOnlyBeginErrorAndEnd()
        {
            // With an empty model path only the begin and end states are reported, with no
            // CommandError between them.
            Assert.Equal(new[] { "RevitConvertBegin", "RevitConvertEnd" }, Reported(Convert("", Path.GetTempFileName())));

            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            // With a model file that does not exist, the third state must be a CommandError whose
            // text contains the missing path, followed directly by the end state.
            List<string> reported = Reported(Convert(missing, Path.Combine(Path.GetTempPath(), "missing.bimzip2"))).ToList();
            Assert.Equal(new[] { "RevitConvertBegin", "OpenIngRvtFile" }, reported.Take(2));
            Assert.StartsWith("CommandError ", reported[2]);
            Assert.Contains(missing, reported[2]);
            Assert.Equal(new[] { "RevitConvertEnd" }, reported.Skip(3));
        }

        [Fact]
        public void OnShutdown_StopsTheServiceAndEndsTheConnection()
        {
            // An empty ConvertCommand is enough, since this test waits only for registration and
            // never for a conversion.
            Server server = new Server(new ConvertCommand());
            IXNERIAExportPanel panel = new IXNERIAExportPanel();
            UIControlledApplication application = Start(server, panel);
            server.Run(application, () => server.Register != null);
            Assert.NotNull(server.Register);

            panel.OnShutdown(application);
            // After OnShutdown the test keeps polling until the peer-disconnected event arrives,
            // within the same 60 second limit.
            server.Run(application, () => server.Disconnected);
            server.Stop();
            Assert.True(server.Disconnected);
        }
    }
}
