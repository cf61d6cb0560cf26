/*
 * Runs a singleton LiteNetLib client inside Revit that connects to a local server, registers this
 * process and turns incoming convert commands into conversions. StartService wires the listeners
 * and connects, PollEvents must be called repeatedly for the handlers to run, and StopService
 * tears the client down. The connected server peer is kept in worker and cleared on disconnect.
 * Every conversion state is serialized back to that peer, and the Begin and End states toggle a
 * busy flag that rejects overlapping conversions.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using LiteNetLib;
using LiteNetLib.Utils;
using Newtonsoft.Json;
using Revit2019.RevitCommand;
using Revit2019.RevitConvert;

namespace Revit2019.RvtConvertServer
{
    public class RvtConvertService
    {
        /// <summary>
        /// The single instance is created eagerly, and the constructor is private, so GetInstance
        /// is the only way to reach it.
        /// </summary>
        private static RvtConvertService rvtConvertService = new RvtConvertService();
        private bool isRvtConverting = false;

        private NetPeer worker;
        private NetManager netManager;

        private readonly object objLockV = new object();

        private UIApplication _uiapplication;

        private RvtConvertService()
        {
        }

        public static RvtConvertService GetInstance()
        {
            return rvtConvertService;
        }

        public void StartService(UIApplication _uIApplication, int serverPort)
        {
            _uiapplication = _uIApplication;
            // Every Revit dialog raised while the service runs is closed by handle as if No had
            // been chosen, so prompts do not wait for a user.
            _uIApplication.DialogBoxShowing += handle;

            EventBasedNetListener listener = new EventBasedNetListener();
            listener.NetworkReceiveEvent += OnNetworkReceive;
            listener.PeerConnectedEvent += OnPeerConnected;

            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                worker = null;
            };

            netManager = new NetManager(listener);
            // Number of milliseconds a peer may stay silent before it is treated as disconnected,
            // here 24 seconds.
            netManager.DisconnectTimeout = 24000;
            bool isStart = netManager.Start();

            if (!isStart)
            {
                return;
            }

            // Connects to the given port on the loopback address with a fixed connection key; the
            // connection completes only during later PollEvents calls.
            netManager.Connect("127.0.0.1", serverPort, "IXNERIASockePortKey");
        }


        public void PollEvents()
        {
            if (null != netManager)
            {
                netManager.PollEvents();
            }
        }

        void handle(object sender, DialogBoxShowingEventArgs e)
        {
            e.OverrideResult((int) TaskDialogResult.No);
        }

        public void StopService()
        {
            lock (objLockV)
            {
                if (null != netManager)
                {
                    netManager.Stop();
                }
                // Clearing netManager turns later PollEvents calls into no-ops until StartService
                // runs again.
                netManager = null;
                worker = null;
            }
        }

        public void OnPeerConnected(NetPeer peer)
        {
            // worker is stored before the register message is sent, so that progress notices can
            // reach this peer.
            worker = peer;
            RegisterCommand registerCommand = new RegisterCommand()
            {
                RevitVersionType = RevitTypeEnum.Revit2019,
                ProcessID = System.Diagnostics.Process.GetCurrentProcess().Id
            };

            string registerCommandJsonData = JsonConvert.SerializeObject(registerCommand);
            byte[] msgData = Encoding.UTF8.GetBytes(registerCommandJsonData);
            peer.Send(msgData, DeliveryMethod.ReliableSequenced);
        }


        public void OnNetworkReceive(NetPeer peer, NetDataReader reader, byte channel, DeliveryMethod deliveryMethod)
        {
            // Only the user payload part of the raw buffer is decoded as UTF-8 JSON.
            string json = Encoding.UTF8.GetString(reader.RawData, reader.UserDataOffset, reader.UserDataSize);
            if (string.IsNullOrEmpty(json)) return;

            // A first pass reads only the base fields to learn CommandType; the full
            // ConvertCommand is parsed only once that type is known.
            BaseCommand revitCommand = JsonConvert.DeserializeObject<BaseCommand>(json);

            // Null results and progress-notice commands are dropped here; of the rest, only
            // ConvertCommand leads to any work.
            if (revitCommand == null
                ||
                revitCommand.CommandType.ToString() == Enum.GetName(typeof(RevitConvertCommandTypeEnum),
                    RevitConvertCommandTypeEnum.NotifyConvertStateCommand))
            {
                //非法命令或者是转换进度通知命令 不处理
                return;
            }

            if (revitCommand.CommandType == RevitConvertCommandTypeEnum.ConvertCommand)
            {
                ConvertCommand convertCommand = JsonConvert.DeserializeObject<ConvertCommand>(json);

                ConvertAfterOpenDoc(new RvtConvertRequest()
                {
                    RvtConvertCommand = convertCommand,
                    NotifyAction = NotifyConvertState
                });
            }
        }


        /// <summary>
        /// 接收到客户端信息 不能直接用
        /// </summary>
        /// <param name="rvtConvertRequest"></param>
        private void ConvertAfterOpenDoc(RvtConvertRequest rvtConvertRequest)
        {
            // NotifyConvertState sets isRvtConverting when the Begin notice passes and clears it
            // on End, so a second command during a conversion only gets an error notice.
            if (this.isRvtConverting)
            {
                rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.CommandError,
                    "错误命令:当前进程正在转换其它rvt文件");
                return;
            }


            try
            {
                ConvertExternalCommand convertExternalCommand =
                    new ConvertExternalCommand(rvtConvertRequest);
                // Execute is called directly rather than through an ExternalEvent, so the whole
                // conversion runs on the thread that delivered the network message.
                convertExternalCommand.Execute(_uiapplication);
            }
            catch (Exception e)
            {
                rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.Abort,
                    e.Message);
            }
        }

        /// <summary>
        /// 通知客服端Revit 转换进度
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="revitConvertState"></param>
        /// <param name="msg"></param>
        private void NotifyConvertState(string projectId, RevitConvertStateEnum revitConvertState, string msg)
        {
            if (revitConvertState == RevitConvertStateEnum.RevitConvertBegin)
            {
                isRvtConverting = true;
            }

            if (revitConvertState == RevitConvertStateEnum.RevitConvertEnd)
            {
                isRvtConverting = false;
            }

            NotifyConvertStateCommand notifyConvertStateCommand = new NotifyConvertStateCommand()
            {
                ProjectID = projectId,
                Msg = msg,
                ProcessID = System.Diagnostics.Process.GetCurrentProcess().Id,
                ConvertState = revitConvertState
            };
            string notifyConvertStateCommandJsonData = JsonConvert.SerializeObject(notifyConvertStateCommand);
            if (null != worker && worker.ConnectionState == ConnectionState.Connected)
            {
                byte[] msgData = Encoding.UTF8.GetBytes(notifyConvertStateCommandJsonData);
                // Progress messages use ReliableOrdered so that each one arrives in order; other
                // states use ReliableSequenced, where only the latest packet is delivered.
                if (revitConvertState == RevitConvertStateEnum.ConvertingToBimzip2)
                {
                    //过程可靠
                    worker.Send(msgData, DeliveryMethod.ReliableOrdered);
                }
                else
                    worker.Send(msgData, DeliveryMethod.ReliableSequenced);
            }
        }
    }
}
