namespace COMM
{
    /// <summary>
    /// 协议选择
    /// </summary>
    public enum SCARD_PROTOCOLS
    {
        /// <summary>
        /// 未定义
        /// </summary>
        SCARD_PROTOCOL_UNDEFINED = 0,
        /// <summary>
        /// T=0 协议
        /// </summary>
        SCARD_PROTOCOL_T0 = 0x0001,
        /// <summary>
        /// T=1 协议
        /// </summary>
        SCARD_PROTOCOL_T1 = 0x0002,
        /// <summary>
        /// 原始协议
        /// </summary>
        SCARD_PROTOCOL_RAW = 0x10000,
    }

    /// <summary>
    /// 共享方式的定义
    /// </summary>
    public enum SCARD_SHAREMODE
    {
        /// <summary>
        /// 独享方式
        /// </summary>
        SCARD_SHARE_EXCLUSIVE = 1,
        /// <summary>
        /// 共享方式
        /// </summary>
        SCARD_SHARE_SHARED = 2,
        /// <summary>
        /// 直接方式
        /// </summary>
        SCARD_SHARE_DIRECT = 3,
    }

    /// <summary>
    /// 智能卡资源管理器的作用域
    /// </summary>
    public enum SCARD_SCOPE : uint
    {
        /// <summary>
        /// 用户区域
        /// </summary>
        SCARD_SCOPE_USER = 0x0000,
        /// <summary>
        /// 终端services的作用域
        /// </summary>
        SCARD_SCOPE_TERMINAL = 0x0001,
        /// <summary>
        /// 系统区域
        /// </summary>
        SCARD_SCOPE_SYSTEM = 0x0002,
    }

    /// <summary>
    /// 指明智能卡释放资源时的方式
    /// </summary>
    public enum SCARD_DISPOSITION
    {
        /// <summary>
        /// 不改变卡的状态
        /// </summary>
        SCARD_LEAVE_CARD = 0,
        /// <summary>
        /// 复位卡
        /// </summary>
        SCARD_RESET_CARD = 1,
        /// <summary>
        /// 关闭卡的电源
        /// </summary>
        SCARD_UNPOWER_CARD = 2,
        /// <summary>
        /// 弹出
        /// </summary>
        SCARD_EJECT_CARD = 3,
    }

    /// <summary>
    /// SCARD_IO_REQUEST
    /// </summary>
    public struct SCARD_IO_REQUEST
    {
        /// <summary>
        /// Fields follow the native PC/SC request header, so their order must stay as declared; the
        /// struct uses default sequential layout and both fields are 4 bytes wide.
        /// </summary>
        public SCARD_PROTOCOLS dwProtocol;
        /// <summary>
        /// This holds the byte size of the whole header, not of the command data. With the two
        /// 4-byte fields, that is 4 + 4 = 8.
        /// </summary>
        public int cbPciLength;
    }
}
