/*
 * Declares the callback shapes the socket client raises to its user: raw received bytes, connect,
 * packets and close reason, plus the close reasons.
 */
namespace Alnolix.Sockets
{
    public delegate void ReceiveBytesEvent(byte[] bytes, int offset, int transferred);
    public delegate void ClientEvent();
    public delegate void ClientEvent<in T>(T obj);
    public enum SocketErrorTypes
    {
        Success,//正常終了
        Reconnect,//プラグイン側からの動作命令(再接続)
        LostConnection,//サーバー切断
        CustomDestroy,//プラグイン側からの動作命令(禁止)
        Destroy,//UnityEditorからのPlayer手動切断
        Unknown
    }
}
