// Stand-in for the conversion server that drives the add-in (for local tests); it is NOT the real server.
// 用法: ConvertServer.exe PORT MODEL OUT.bimzip2
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LiteNetLib;
using Newtonsoft.Json;
using Revit2019.RevitCommand;
using Revit2019.RevitConvert;

namespace ConvertServer
{
    public class Program
    {
        private const string ConnectKey = "IXNERIASockePortKey";
        private const int TimeoutSeconds = 120;

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: ConvertServer.exe PORT MODEL OUT.bimzip2");
                return 1;
            }

            int port = int.Parse(args[0]);
            string rvtFile = Path.GetFullPath(args[1]);
            string bimzip2File = Path.GetFullPath(args[2]);

            bool success = false;   // 是否在 RevitConvertEnd 之前收到 SuccessComplete
            int? exitCode = null;   // 设置后退出循环
            EventBasedNetListener listener = new EventBasedNetListener();

            // 只接受带正确连接密钥的请求
            listener.ConnectionRequestEvent += request => request.AcceptIfKey(ConnectKey);

            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                if (exitCode == null)
                {
                    Console.WriteLine("Peer disconnected before RevitConvertEnd: " + info.Reason);
                    exitCode = 1;
                }
            };

            listener.NetworkReceiveEvent += (peer, reader, channel, deliveryMethod) =>
            {
                string json = Encoding.UTF8.GetString(reader.RawData, reader.UserDataOffset, reader.UserDataSize);
                reader.Recycle();

                // 先只读 CommandType，再按具体类型反序列化
                BaseCommand baseCommand = JsonConvert.DeserializeObject<BaseCommand>(json);
                if (baseCommand == null)
                {
                    return;
                }

                if (baseCommand.CommandType == RevitConvertCommandTypeEnum.RegisterCommand)
                {
                    RegisterCommand registerCommand = JsonConvert.DeserializeObject<RegisterCommand>(json);
                    Console.WriteLine("Register: ProcessID=" + registerCommand.ProcessID +
                                      " RevitVersionType=" + registerCommand.RevitVersionType);

                    ConvertCommand convertCommand = new ConvertCommand()
                    {
                        ProjectID = Guid.NewGuid().ToString(),
                        RvtFileFullPath = rvtFile,
                        Bimzip2FileFullPath = bimzip2File
                    };
                    string convertJson = JsonConvert.SerializeObject(convertCommand);
                    peer.Send(Encoding.UTF8.GetBytes(convertJson), DeliveryMethod.ReliableOrdered);
                    Console.WriteLine("Sent ConvertCommand: " + convertJson);
                }
                else if (baseCommand.CommandType == RevitConvertCommandTypeEnum.NotifyConvertStateCommand)
                {
                    NotifyConvertStateCommand notify = JsonConvert.DeserializeObject<NotifyConvertStateCommand>(json);
                    Console.WriteLine(notify.ConvertState + ": " + notify.Msg);

                    if (notify.ConvertState == RevitConvertStateEnum.SuccessComplete) success = true;
                    if (notify.ConvertState == RevitConvertStateEnum.RevitConvertEnd && exitCode == null) exitCode = success ? 0 : 1;
                }
            };

            NetManager netManager = new NetManager(listener);
            if (!netManager.Start(IPAddress.Parse("127.0.0.1"), IPAddress.IPv6Loopback, port))
            {
                Console.Error.WriteLine("Cannot listen on 127.0.0.1:" + port);
                return 1;
            }
            Console.WriteLine("Listening on 127.0.0.1:" + port);

            // LiteNetLib 只在 PollEvents 中触发事件
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (exitCode == null)
            {
                netManager.PollEvents();
                if (stopwatch.Elapsed.TotalSeconds > TimeoutSeconds)
                {
                    Console.WriteLine("Timed out after " + TimeoutSeconds + " s");
                    exitCode = 1;
                }

                Thread.Sleep(15);
            }

            // ConvertingToBimzip2 走 ReliableOrdered，与 RevitConvertEnd（ReliableSequenced）不在同一通道，
            // 可能晚到，所以再轮询一会儿把它们打印出来
            for (int i = 0; i < 20; i++)
            {
                netManager.PollEvents();
                Thread.Sleep(15);
            }

            netManager.Stop();
            Console.WriteLine("Exit " + exitCode.Value);
            return exitCode.Value;
        }
    }
}
