/*
 * Keeps four per-user settings in ApplicationSettingsBase storage behind one synchronized shared
 * instance. Each property reads and writes the indexer under its own name and casts the stored
 * value to its type.
 */
using System.Configuration;

namespace ToolKit.Properties
{
    /// <summary>
    /// 用户设置
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to the settings from several threads is
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// 保存前重设每个设置：Mono 保存时把仍为默认值的设置写为空值
        /// </summary>
        public override void Save()
        {
            // Reading each value and writing it back through the indexer turns every setting,
            // including one that still holds its default, into an explicitly assigned value before
            // base.Save writes them.
            foreach (SettingsProperty p in Properties) this[p.Name] = this[p.Name];
            base.Save();
        }

        /// <summary>
        /// 投票时写 SDK 日志
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableSDKLog
        {
            get { return (bool)this["EnableSDKLog"]; }
            set { this["EnableSDKLog"] = value; }
        }

        /// <summary>
        /// 基站连接模式 1-USB 2-TCP
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int BaseConnectMode
        {
            // The stored value is already converted to int from the default text "1", so a direct
            // unboxing cast works here.
            get { return (int)this["BaseConnectMode"]; }
            set { this["BaseConnectMode"] = value; }
        }

        /// <summary>
        /// TCP 连接的 IP 地址（多个地址用“,”分隔）
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string BaseConnectIPAdd
        {
            // The whole comma-separated list is kept as one string. Splitting it into addresses is
            // left to the code that uses it.
            get { return (string)this["BaseConnectIPAdd"]; }
            set { this["BaseConnectIPAdd"] = value; }
        }

        /// <summary>
        /// 连接的基站编号
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string BaseConnectID
        {
            get { return (string)this["BaseConnectID"]; }
            set { this["BaseConnectID"] = value; }
        }
    }
}
