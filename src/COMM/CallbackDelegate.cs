namespace COMM
{
    /// <summary>
    /// 声明回调函数
    /// </summary>
    /// <param name="message"></param>
    public delegate void CallbackDelegate(string message);
}
