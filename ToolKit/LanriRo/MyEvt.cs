namespace LanriRo
{
    /// <summary>
    /// 投票类型
    /// </summary>
    public enum VoteType { None, SignIn, Choices, Vote, TrueFalse, Sequence, Number, Cloze, RushAnswer, Election }

    /// <summary>
    /// 基座连接状态事件
    /// </summary>
    public delegate void BaseConnectEvt(BasePar par);
    /// <summary>
    /// 基座重连事件
    /// </summary>
    public delegate void ReTryConnectEvt();
    /// <summary>
    /// 重连之前的事件，BaseUsedByApp：正在使用基座的应用程序
    /// </summary>
    public delegate void BeforeReTryConnectEvt(string BaseUsedByApp, out bool isReTry);
    /// <summary>
    /// 遥控器按键数据事件
    /// </summary>
    public delegate void KeyVoteEvt(KeyData kd);
}
