using System;
using System.Runtime.InteropServices;

namespace MIREVIK.PCSC
{
    /// <summary>
    /// 协议选择
    /// </summary>
    public enum SCARD_PROTOCOLS
    {
        /// <summary>
        /// 未定义
        /// </summary>
        SCARD_PROTOCOL_UNDEFINED = 0, // There is no active protocol.
        /// <summary>
        /// T=0 协议
        /// </summary>
        SCARD_PROTOCOL_T0 = 0x0001, // T=0 is the active protocol.
        /// <summary>
        /// T=1 协议
        /// </summary>
        SCARD_PROTOCOL_T1 = 0x0002, // T=1 is the active protocol.
        /// <summary>
        /// 原始协议
        /// </summary>
        SCARD_PROTOCOL_RAW = 0x10000, // Raw is the active protocol.
    }

    /// <summary>
    /// 共享方式的定义，CERD的共享方式
    /// </summary>
    public enum SCARD_SHAREMODE
    {
        /// <summary>
        /// 独享方式，只有应用程序向读写器提出请求的那个程序能操纵卡片。
        /// </summary>
        SCARD_SHARE_EXCLUSIVE = 1,
        /// <summary>
        /// 共享方式，在建立应用程序与读写器连接时未指定需要独占方式时，该应用程序使用共享方式。
        /// </summary>
        SCARD_SHARE_SHARED = 2,
        /// <summary>
        /// 直接方式。表示直接与读写器连接。通常在连接卡之前的装载行为中使用。
        /// </summary>
        SCARD_SHARE_DIRECT = 3,
    }

    /// <summary>
    /// 定义SCardEstablishContext函数中的scope，即智能卡资源管理器
    /// </summary>
    public enum SCARD_SCOPE : uint
    {
        /// <summary>
        /// 用户区域，任何数据的改变只影响到当前用户
        /// </summary>
        SCARD_SCOPE_USER = 0x0000,
        /// <summary>
        /// 终端services的作用域
        /// </summary>
        SCARD_SCOPE_TERMINAL = 0x0001,
        /// <summary>
        /// 系统区域，任何数据的改变影响到所有的用户，不能通过网络访问读写器
        /// </summary>
        SCARD_SCOPE_SYSTEM = 0x0002,
    }

    /// <summary>
    /// 指明智能卡释放资源是的方式
    /// </summary>
    public enum SCARD_DISPOSITION
    {
        /// <summary>
        /// 不改变卡的状态
        /// </summary>
        SCARD_LEAVE_CARD = 0,
        /// <summary>
        /// 通过卡复位(在未确定系统不再使用之前避免使用。在连接读取器时允许使用此参数。它用于防止应用程序错过重置。)
        /// </summary>
        SCARD_RESET_CARD = 1,
        /// <summary>
        /// 通过打开然后关闭卡的电源
        /// </summary>
        SCARD_UNPOWER_CARD = 2,
        /// <summary>
        /// 弹出
        /// </summary>
        SCARD_EJECT_CARD = 3,
    }

    /// <summary>
    /// 读卡器中卡的状态 (SCardState)
    /// </summary>
    public enum SCARD_STATUS
    {
        SCARD_UNKNOWN = 0,
        SCARD_ABSENT = 1,
        SCARD_PRESENT = 2,
        SCARD_SWALLOWED = 3,
        SCARD_POWERED = 4,
        SCARD_NEGOTIABLE = 5,
        SCARD_SPECIFIC = 6,
    }

    /// <summary>
    /// SCARD_IO_REQUEST
    /// </summary>
    public struct SCARD_IO_REQUEST
    {
        /// <summary>
        /// The enum is stored as a 32-bit int, matching the native DWORD, so keep this field first
        /// and do not change the enum's underlying type.
        /// </summary>
        public SCARD_PROTOCOLS dwProtocol;
        /// <summary>
        /// This must hold the header size in bytes, 8 for this two-field layout, or the smart-card
        /// service reads the wrong length for the protocol header passed to SCardTransmit.
        /// </summary>
        public int cbPciLength;
    }

    /// <summary>
    /// These are direct bindings to WinSCard.dll. Every call returns a PC/SC status code, where 0
    /// means SCARD_S_SUCCESS and any other value is an error or warning. SetLastError is false, so
    /// Marshal.GetLastWin32Error tells nothing and the return value is the only error report.
    /// CharSet.Ansi makes string parameters such as szReader marshal as 8-bit text, and the A entry
    /// points are bound. SCardListReaders fills a byte array instead of a string: reader names come
    /// back as one multi-string, each name null-terminated and the list ending in an extra null.
    /// Callers must split on zero bytes and stop at the empty entry. Buffer-size parameters passed
    /// by ref are in-out. On input they give the array capacity, and on return they hold the bytes
    /// written, so callers should trim to that length rather than the array length. The context
    /// from SCardEstablishContext must outlive every card handle made from it. Disconnect each card
    /// before releasing the context, since the release makes later calls on that context fail.
    /// </summary>
    internal static class WinsCard
    {
        /// <summary>
        /// 建立资源管理器的上下文
        /// </summary>
        /// <param name="dwScope">智能卡的作用域</param>
        /// <param name="reserverd1">为将来使用保留的参数，通常为 null</param>
        /// <param name="reserverd2">为将来使用保留的参数，通常为 null</param>
        /// <param name="hContext">返回的智能卡资源管理器资源的上下文</param>
        /// <returns>
        /// 成功返回SCARD_S_SUCCESS，内部一致性检查失败返回SCARD_F_INTERNAL_ERROR,缺少内存返回SCARD_E_NO_MEMORY
        /// </returns>
        [DllImport("WinSCard.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern UInt32 SCardEstablishContext(SCARD_SCOPE dwScope, Int32 reserverd1, Int32 reserverd2, out IntPtr hContext);

        /// <summary>
        /// 列出系统中可用的智能读卡器
        /// </summary>
        /// <param name="hContext">智能卡资源管理器资源上下文</param>
        /// <param name="mszGroups">特殊区域的列表，保留参数，通常设为null</param>
        /// <param name="mszReaders">智能卡阅读器名称的列表，类型MULTI_STRING，长度(mszReaders)等于-2*SCARD_AUTOALLOCATE</param>
        /// <param name="mszReadersSize">mszReaders的大小，如果等于0 那么不返回mszReaders</param>
        /// <returns>
        /// 返回值类似SCardEstablishContext
        /// </returns>
        [DllImport("WinSCard.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern UInt32 SCardListReaders(IntPtr hContext, Byte[] mszGroups, Byte[] mszReaders, ref Int32 mszReadersSize);

        /// <summary>
        /// 用来完成你的应用程序和指定的智能卡之间的连接
        /// </summary>
        /// <param name="hContext">智能卡资源管理器资源上下文，调用SCardEstablishContext返回的值</param>
        /// <param name="szReader">具体的智能卡读卡器的名称</param>
        /// <param name="dwShareMode">共享模式，应用程序同这个卡通讯的模式方式</param>
        /// <param name="dwProtocols">所支持的通信协议位图，应用程序使用的同这个卡通信的协议</param>
        /// <param name="hCard">智能卡句柄</param>
        /// <param name="activeProtocol">协议的身份，应用程序使用dwProtocols来设置特定的协议</param>
        /// <returns>
        /// 成功返回SCARD_S_SUCCESS,如果参数无效返回SCARD_E_INVALID_PARAMETER,如果一个SCARD_SHARE_DIRECTmode连接
        /// 前已经同这个设备建立了其他连接返回SCARD_E_SHARING_VIOLATION，如果资源管理器的身份无效返回SCARD_E_INVALID_HANDLE
        /// 同读卡器的通讯错误返回SCARD_E_READER_UNAVAILABLE，如果读卡器上没有卡返回SCARD_W_REMOVED_CARD,如果请求的协议
        /// 不支持或者读卡器和卡之间的协商失败返回SCARD_E_PROTO_MISMATCH，
        /// 如果指定的读卡器没有找到返回SCARD_E_UNKNOWN_READER,如果卡中的信号丢失返回SCARD_W_UNRESPONSIVE_CARD，
        /// 如果卡没有正确的通电或者卡信息不兼容返回SCARD_W_UNSUPPORTED_CARD，如果返回别的错误代码返回SCARD_F_INTERNAL_ERROR
        /// </returns>
        [DllImport("WinSCard.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern UInt32 SCardConnect(
            IntPtr hContext,
            string szReader,
            SCARD_SHAREMODE dwShareMode,
            SCARD_PROTOCOLS dwProtocols,
            ref IntPtr hCard,
            ref SCARD_PROTOCOLS activeProtocol);

        /// <summary>
        /// 获取当前读卡器的状态和协议的指针，如果卡在SCARD_SPECIFIC状态，直接返回
        /// </summary>
        /// <param name="hCard">智能卡句柄，调用SCardConnect获得的智能卡“魔牌”.Card handle establish by SCardConnect.</param>
        /// <param name="pdwState">卡的最新状态</param>
        /// <param name="pdwProtocol">当前使用的协议</param>
        /// <param name="ATR">长度为32的与卡关联的ATR字符串，如果pbatr为NULL，那么该参数被忽略</param>
        /// <param name="length">ATR的长度</param>
        /// <returns>
        /// 成功返回SCARD_S_SUCCESS，没有读卡器返回SCARD_W_REMOVED_CARD，应用程序同过取消跟踪释放资源管理器的上下文返回SCARD_E_CANCELLED
        /// 如果句柄无效返回SCARD_E_INVALID_HANDLE，如果卡上信号丢失返回SCARD_W_UNRESPONSIVE_CARD，如果卡没有正确通电或者
        /// 无法确认卡的信息返回SCARD_W_UNSUPPORTED_CARD
        /// </returns>
        [DllImport("WinSCard.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern UInt32 SCardState(
            IntPtr hCard,
            ref SCARD_STATUS pdwState,
            ref SCARD_PROTOCOLS pdwProtocol,
            byte[] ATR,
            ref Int32 length);

        /// <summary>
        /// 向智能卡发送命令
        /// </summary>
        /// <param name="hCard">智能卡句柄，就是调用SCardConnect获得的智能卡魔牌.Smart card's handle</param>
        /// <param name="pioSendPci">请求结构体SCARD_IO_REQUEST，成功返回则传给两个struct，否则错误</param>
        /// <param name="pbSendBuffer">发送卡的命令的缓冲区</param>
        /// <param name="cbSendLength">命令的长度</param>
        /// <param name="pioRecvPci">接收卡的返回值得结构体，包含协议信息，T0为0，T1为1，原始协议根据实际信息具体决定</param>
        /// <param name="pbRecvBuffer">接收缓冲区，包含卡返回的响应</param>
        /// <param name="pcbRecvLength">接收缓冲区的长度</param>
        /// <returns>
        /// SCARD_S_SUCCESS,SCARD_E_CANCELLED,SCARD_E_INVALID_HANDLE,SCARD_E_INVALID_VALUE,
        /// SCARD_F_COMM_ERROR,SCARD_F_INTERNAL_ERROR,SCARD_E_NOT_TRANSACTED,
        /// SCARD_E_PROTO_MISMATCH,SCARD_E_READER_UNAVAILABLE,SCARD_W_REMOVED_CARD,SCARD_W_RESET_CARD,SCARD_W_UNPOWERED_CARD,
        /// SCARD_W_UNRESPONSIVE_CARD,SCARD_W_UNSUPPORTED_CARD
        /// </returns>
        [DllImport("WinSCard.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern UInt32 SCardTransmit(
            IntPtr hCard,
            ref SCARD_IO_REQUEST pioSendPci,
            byte[] pbSendBuffer,
            Int32 cbSendLength,
            ref SCARD_IO_REQUEST pioRecvPci,
            byte[] pbRecvBuffer,
            ref Int32 pcbRecvLength);

        /// <summary>
        /// 中断终止进行该中断调用的应用程序和智能卡之间的会话，该函数可能掩盖掉SCardTrackleCard的其他动作
        /// </summary>
        /// <param name="hCard">智能卡句柄，连接SCardConnect的句柄</param>
        /// <param name="dwDisposition">当卡正在使用中应用程序终止是的操作</param>
        /// <returns>
        /// 成功返回SCARD_S_SUCCESS，如果句柄指向一个无效的智能卡返回SCARD_E_INVALID_HANDLE，
        /// 如果句柄是无效的智能卡读卡器返回SCARD_E_READER_UNAVAILABLE，如果发生未知读卡器错误
        /// 返回SCARD_F_UNKNOWN_ERROR，如果分离观测发生错误返回SCARD_F_INTERNAL_ERROR，
        /// 如果函数产生意外或者不可预料的错误返回SCARD_F_WAITED_TOO_LONG
        /// </returns>
        [DllImport("WinSCard.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern UInt32 SCardDisconnect(
            IntPtr hCard,
            SCARD_DISPOSITION dwDisposition);

        /// <summary>
        /// 释放智能卡资源管理器建立的通讯上下文，任何正在使用资源管理器的操作均会失败
        /// </summary>
        /// <param name="hContext">智能卡资源管理器的上下文，来自SCardEstablishContext函数的调用</param>
        /// <returns>成功则返回SCARD_S_SUCCESS，否则返回SCARD_E_INVALID_HANDLE，或者SCARD_F_INTERNAL_ERROR</returns>
        [DllImport("WinSCard.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern UInt32 SCardReleaseContext(
            IntPtr hContext);

        /// <summary>
        /// Reads a reader or card attribute chosen by dwAttrId into pbAttr. Pass a null buffer to
        /// get the needed size in pcbAttrLen, then call again with an array of that size. On
        /// success, pcbAttrLen holds the count of valid bytes, which may be less than the array
        /// length. Attributes can only be read through a handle from SCardConnect, including one
        /// opened with SCARD_SHARE_DIRECT when no card is present.
        /// </summary>
        [DllImport("WinSCard.dll", CharSet = CharSet.Ansi, SetLastError = false)]
        public static extern UInt32 SCardGetAttrib(
            IntPtr hCard,
            Int32 dwAttrId,
            byte[] pbAttr,
            ref Int32 pcbAttrLen);
    }
}
