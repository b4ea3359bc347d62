/*
 * Publishes one object over a .NET Remoting IPC channel so other processes on the same machine can
 * send it requests. A server calls OpenService with a port name. That registers the channel,
 * publishes a new instance and keeps the channel in the static Ipc field so CloseService can
 * unregister it. A client calls GetService with the same name to get a proxy. Request calls made
 * on the proxy run in the server and are answered by whatever handler is attached to OnGetData.
 * Param carries key/value data across the process boundary, and the JSON helpers convert objects
 * to and from strings.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;

namespace ProService
{
    /// <summary>
    /// 调试服务组件 ，用于与其它程序进行进程间通信
    /// </summary>
    public class MyService : MarshalByRefObject
    {
        /// <summary>
        /// 使生存期为无穷大
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never expires the published object, so client proxies
            // stay usable while the channel is registered.
            return null;
        }

        /// <summary>
        /// 获取数据请求处理委托
        /// </summary>
        public event DelegateGetData OnGetData;

        /// <summary>
        /// 获取数据请求函数
        /// </summary>
        /// <param name="e">传入的参数</param>
        /// <returns>返还的的数据</returns>
        public Param Request(Param e)
        {
            Param rg = null;
            // With no handler attached the result stays null, and that null is what the remote
            // caller receives.
            if (OnGetData != null)
                OnGetData(e, out rg);
            return rg;
        }

        /// <summary>
        /// 获得服务对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        static public MyService GetService(string name)
        {
            return (MyService)Activator.GetObject(typeof(MyService), "ipc://" + name + "/name");
        }
        /// <summary>
        /// 打开服务
        /// </summary>
        /// <param name="name"></param>
        static public MyService OpenService(string name)
        {
            MyService rg=null ;
            try
            {
                System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider server = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
                System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider client = new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider();

                // Sets the server formatter's deserialization level for incoming messages to Low.
                server.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

                // 为所有用户创建匿名 SID。
                System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);

                // 将匿名 SID 转换为 NTAccount 类型，以取得本地化的名称。
                System.Security.Principal.NTAccount acct =
                    sid.Translate(typeof(System.Security.Principal.NTAccount)) as System.Security.Principal.NTAccount;

                System.Collections.Hashtable Properties = new System.Collections.Hashtable();

                // 为该信道创建安全描述符以允许任意用户访问和管理该信道

                Properties["portName"] = name;
                Properties["name"] = "name";
                // The account name is translated from the well-known world SID rather than written
                // out, so the group name matches the local Windows language.
                Properties["authorizedGroup"] = acct.Value;

                Ipc = new System.Runtime.Remoting.Channels.Ipc.IpcChannel(Properties, client, server);

                // Passing false registers the channel with security turned off.
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(Ipc, false);

                rg = new MyService();

                // The instance is published under the channel name, so every remote Request on
                // this port runs on this single object.
                System.Runtime.Remoting.RemotingServices.Marshal(rg, Ipc.ChannelName);
            }
            catch (Exception err)
            {
                 // Errors are shown to the user instead of thrown, so callers must check the
                 // result for null.
                 MessageBox.Show(err.ToString());
            }
            return rg;
        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        static public void CloseService()
        {
            try
            {
                // Only the channel stored by the most recent OpenService call is unregistered. Any
                // error is swallowed, and Ipc keeps its old value.
                if (Ipc != null)
                    System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(Ipc);
            }
            catch { }
        }

        /// <summary>
        /// Set by OpenService and read by CloseService.
        /// </summary>
        static public System.Runtime.Remoting.Channels.Ipc.IpcChannel Ipc = null;

        /// <summary>
        /// 序列号对象
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static public string SerializeObj(object obj)
        {
            string rg = "";
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                rg = js.Serialize(obj);
            }
            catch { }
            // An empty string signals that serialization failed.
            return rg;
        }

        /// <summary>
        /// 反序列号对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns></returns>
        static public T DeserializeObj<T>(string str)
        {
            T rg = default(T);
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                rg = js.Deserialize<T>(str);
            }
            catch { }
            // On any failure, such as null or malformed input, default(T) is returned, which is
            // null for reference types.
            return rg;
        }
    }

    /// <summary>
    /// 参数类型
    /// </summary>
    [Serializable]
    public class Param
    {
        /// <summary>
        /// 参数表
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Pa = new System.Collections.Generic.Dictionary<string, object>();
    }

    /// <summary>
    /// 读取数据请求
    /// </summary>
    /// <param name="e"></param>
    public delegate void DelegateGetData(Param e, out Param res);
}
