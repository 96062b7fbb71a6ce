/*
 * A MonoBehaviour base for UI screens, with virtual callbacks for game-server connection events,
 * the device back key and server replies passed as raw strings. Every method here is empty, so a
 * subclass overrides only the events it handles and the rest are ignored.
 */
using UnityEngine;

public class UIBase : MonoBehaviour
{
    public virtual void onGameServerConnectOK()
    {
    }

    public virtual void onGameServerConnectFailed(string msg)
    {
    }

    public virtual void onGameServerConnectionLost(string msg)
    {
    }

    public virtual void onDeviceBackKeyEvent()
    {
    }

    public virtual void onShopBuy(string str, int tmpl)
    {
    }

    public virtual void onCombineItem(string str)
    {
    }

    public virtual void onServerConfig(string str)
    {
    }

    public virtual void onServerListChanged(string str)
    {
    }

    public virtual void onUpgradeBag(string str)
    {
    }

    public virtual void onUpgradeClan(string str)
    {
    }

    public virtual void onTop10List(string str)
    {
    }

    /// <summary>
    /// Unlike the other replies, player details also carry the id of the player they belong to.
    /// </summary>
    public virtual void onPlayerDetail(int plyID, string str)
    {
    }

    public virtual void onApplyClanFlag(string str)
    {
    }

    public virtual void onGetClanHistory(string str)
    {
    }

    public virtual void onGetPlayerTop10(string str)
    {
    }

    public virtual void onGetClanTop10(string str)
    {
    }

    public virtual void onBagPassChanged(string str)
    {
    }

    public virtual void onBagUnlocked(string str)
    {
    }

    public virtual void onMarketlist(string str)
    {
    }

    public virtual void onVerifyEmail(string str)
    {
    }

    public virtual void onRelationChanged(string str)
    {
    }

    public virtual void onClanMembersChanged(string str)
    {
    }
}
