/*
 * Draws the in-match and end-of-match scoreboard. It holds a sortable grid with one row per
 * player, and mDatas keys each row by player id so that rows can later be updated, recoloured or
 * removed. It also draws a title, team scores, rewards and buttons. Callers feed rows through
 * addScoreItem, updateScoreItem and removeScoreItem, and onGameOver switches to gamed mode, stores
 * the rewards and starts the experience bar animation. setLayout must run before onGUI, because it
 * computes every rectangle and the bar's starting fill. Button presses leave the frame only as
 * name strings passed to the onBtnClicked event.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreFrame : UIElement
{
    /// <summary>
    /// scores draws only the grid, title and close button; gamed adds team scores, rewards, rank
    /// progress and the play-again, menu and share controls.
    /// </summary>
    public enum Mode
    {
        scores,
        gamed,
    }
    public delegate void OnBtnClicked(string btnName, params object[] objs);

    public Mode mode = Mode.scores;

    Rect mCloseRect;

    Rect mExpBarRect;
    Rect mCurrRankRect;
    Rect mNextRankRect;

    Rect mMoneyIconRect;
    Rect mMoneyRect;
    Rect mExpIconRect;
    Rect mExpRect;

    Rect mTitleRect;
    Rect mTitleTextRect;

    Rect mKill1Rect;
    Rect mKill2Rect;

    Rect mPlayAgainRect;
    Rect mShowMenusRect;
    Rect mShareRankRect;

    int mRewardMoney;
    int mRewardExp;

    ScrollBar mExpBar = null;

    public event OnBtnClicked onBtnClicked = null;

    GridView mScoreView = new GridView();
    /// <summary>
    /// Maps player id to that player's grid row. Dictionary.Add throws when an id is already
    /// present, so a row must be removed before the same id can be added again.
    /// </summary>
    Dictionary<int, GridView.Row> mDatas = new Dictionary<int, GridView.Row>();

    public string text = string.Empty;
    public Color textCol = Color.cyan;

    GUIStyle mTextENStyle = new GUIStyle();
    GUIStyle mTextCNStyle = new GUIStyle();

    /// <summary>
    /// Builds the seven grid columns, whose indexes are fixed and reused by every setGrid call
    /// below: 0 rank, 1 name, 2 points, 3 deaths, 4 headshots, 5 follow button, 6 block toggle.
    /// </summary>
    public ScoreFrame()
    {
        mScoreView.titleHeight = 48 * Rector.yscale;
        mScoreView.rowHeight = 48 * Rector.yscale;
        mScoreView.gridPads = new Vector2(10 * Rector.xscale, 0);

        mScoreView.addColumn("Rank", TextAnchor.MiddleCenter);
        mScoreView.addColumn("Name", "WWWWWWWWWW", TextAnchor.MiddleLeft);
        mScoreView.addColumn("S", "999", TextAnchor.MiddleCenter);
        mScoreView.addColumn("D", "999", TextAnchor.MiddleCenter);
        mScoreView.addColumn("H", "999", TextAnchor.MiddleCenter);
        mScoreView.addColumn("Friend", 80, TextAnchor.MiddleCenter);
        mScoreView.addColumn("Block", 80, TextAnchor.MiddleCenter);
        // Sorting uses column 2, the points column.
        mScoreView.setSortIndex(2);

        mExpBar = new ScrollBar();
        mExpBar.frontTex = DataMgr.scrollbarfront;
        mExpBar.backTex = DataMgr.scrollbarback;

        mTextENStyle.font = DataMgr.enFont;
        mTextENStyle.fontSize = Rector.fontSize(20);
        mTextENStyle.normal.textColor = Color.white;
        mTextENStyle.alignment = TextAnchor.MiddleCenter;
        mTextCNStyle.font = DataMgr.sysFont;
        mTextCNStyle.fontSize = Rector.fontSize(40);
        mTextCNStyle.normal.textColor = Color.white;
        mTextCNStyle.alignment = TextAnchor.MiddleCenter;
    }
    protected override void onVisible(bool v)
    {
        // Acts only on a real change of visibility. Rows added or updated while the frame is
        // hidden are not sorted, and showing the frame applies sort column 2 again.
        if (mVisible != v)
        {
            if (v)
                mScoreView.setSortIndex(2);
            else
                mScoreView.onInvisible();
        }
    }
    public override void setLayout(float x, float y, float w, float h, GUIAlign al)
    {
        base.setLayout(x, y, w, h, al);

        // The grid view takes the layout rectangle before mRect is replaced by the full screen
        // rectangle on the next line.
        mScoreView.setLayout(rect);


        mRect = DataMgr.screenRect;
        mTitleRect = Rector.rect(0, 5 * Rector.yscale, rect.width, 48 * Rector.yscale, GUIAlign.Top);
        // The title text area is as wide as the word DRAW rendered in the large font. The two team
        // score labels share that size and flank it, 5 units away on each side.
        Vector2 s = Utility.stringRenderSize("DRAW", mTextCNStyle);
        mTitleTextRect = Rector.rect(0, 0, s.x, mTitleRect.height, mTitleRect, GUIAlign.Center);
        mKill1Rect = Rector.rect(-5, 0, mTitleTextRect.width, mTitleTextRect.height, mTitleTextRect, GUIAlign.Right, GUIAlign.Left);
        mKill2Rect = Rector.rect(5, 0, mTitleTextRect.width, mTitleTextRect.height, mTitleTextRect, GUIAlign.Left, GUIAlign.Right);

        mCloseRect = Rector.scaleRect(-5, 5, 48, 48, rect, GUIAlign.RightTop);
        mCloseRect = Rector.smallSquareRect(mCloseRect);

        // Play again is centred near the bottom edge, with the menu and share buttons placed
        // beside it at 20-unit gaps.
        mPlayAgainRect = Rector.scaleRect(0, -20, 150, 60, rect, GUIAlign.Bottom);
        mShowMenusRect = Rector.scaleRect(-20, 0, 150, 60, mPlayAgainRect, GUIAlign.Right, GUIAlign.Left);
        mShareRankRect = Rector.scaleRect(20, 0, 150, 60, mPlayAgainRect, GUIAlign.Left, GUIAlign.Right);

        //for gamed
        Rect bar = Rector.rect(0, 0, mTitleRect.width, mTitleRect.height, mTitleRect, GUIAlign.Top, GUIAlign.Bottom);
        // The experience bar is a fifth of the title width, centred in a strip directly below the
        // title, and then fitted to the bar texture's proportions. The current and next rank icons
        // sit against its two ends.
        mExpBarRect = Rector.rect(0, 0, bar.width * 0.2f, 48f, bar, GUIAlign.Center);
        mExpBarRect = Utility.bestRect(mExpBarRect, DataMgr.scrollbarfront);

        mCurrRankRect = Rector.scaleRect(0, 0, 48f, 48f, mExpBarRect, GUIAlign.Right, GUIAlign.Left);
        mNextRankRect = Rector.scaleRect(0, 0, 48f, 48f, mExpBarRect, GUIAlign.Left, GUIAlign.Right);

        mMoneyIconRect = Rector.scaleRect(5, 0, 32, 32, bar, GUIAlign.LeftTop);
        mMoneyIconRect = Rector.bigSquareRect(mMoneyIconRect);

        // Money amount, EXP label and EXP amount form three cells of equal width, sized for the
        // text +999 and placed left to right with 5 scaled units between them.
        s = Utility.stringRenderSize("+999", mTextCNStyle);
        mMoneyRect = Rector.rect(5 * Rector.xscale, 0, s.x, mMoneyIconRect.height, mMoneyIconRect, GUIAlign.Left, GUIAlign.Right);
        mExpIconRect = mMoneyRect;
        mExpIconRect.x = mMoneyRect.x + mMoneyRect.width + 5 * Rector.xscale;
        mExpRect = mExpIconRect;
        mExpRect.x = mExpIconRect.x + mExpIconRect.width + 5 * Rector.xscale;

        mExpBar.setLayout(mExpBarRect);
        mExpBar.visible = true;
        mExpBar.textOption = ScrollBar.TextOption.curMaxValue;
        // The bar starts at the player's current experience with no animation; for example, exp
        // 150 of maxExp 200 gives a fixed fill of 0.75.
        mExpBar.maxValue = DataMgr.gameServer.myPlyData.maxExp;
        mExpBar.setFixedRate(DataMgr.gameServer.myPlyData.exp / mExpBar.maxValue);
    }
    public void onGUI()
    {
        if (!visible)
            return;

        // Draws a semi-transparent backdrop, then resets the colour so the later draws are not
        // tinted.
        GUI.color = DataMgr.halfWhite;
        GUI.Box(rect, string.Empty, DataMgr.boxStyle);
        GUI.color = Color.white;

        mScoreView.onGUI();

        mTextCNStyle.normal.textColor = Color.white;
        Utility.outlineLabel(mTitleTextRect, text, mTextCNStyle, textCol);

        PlayerNetData mydata = DataMgr.gameServer.myPlyData;
        Room room = mydata.room;

        if (mode == Mode.gamed)
        {
            mTextCNStyle.normal.textColor = Color.white;
            mTextCNStyle.alignment = TextAnchor.MiddleCenter;
            // The player's own team score always goes in the left slot in green and the opponents'
            // in the right slot in red. Team 1 owns score1, and any other team owns score2.
            if (room.isTeamMatch())
            {
                if (mydata.team == 1)
                {
                    Utility.outlineLabel(mKill1Rect, room.score1.ToString(), mTextCNStyle, Color.green);
                    Utility.outlineLabel(mKill2Rect, room.score2.ToString(), mTextCNStyle, Color.red);
                }
                else
                {
                    Utility.outlineLabel(mKill1Rect, room.score2.ToString(), mTextCNStyle, Color.green);
                    Utility.outlineLabel(mKill2Rect, room.score1.ToString(), mTextCNStyle, Color.red);
                }
            }

            if (DataMgr.gameServer.online)
            {
                // At the top rank level there is no next rank, so the icons and the experience bar
                // are skipped, while the rewards are still shown.
                if (mydata.level < DataMgr.maxRankLevel)
                {
                    GUI.DrawTexture(mCurrRankRect, DataMgr.rankIcon(mydata.level));
                    GUI.DrawTexture(mNextRankRect, DataMgr.rankIcon(mydata.level + 1));

                    mTextENStyle.normal.textColor = Color.yellow;
                    mExpBar.draw(mTextENStyle);
                }

                mTextCNStyle.alignment = TextAnchor.MiddleLeft;

                GUI.DrawTexture(mMoneyIconRect, DataMgr.moneyIcon);
                DataMgr.labelStyle.normal.textColor = Color.green;
                mTextCNStyle.normal.textColor = Color.white;
                Utility.outlineLabel(mMoneyRect, "+" + mRewardMoney, mTextCNStyle);

                Utility.shadowLabel(mExpIconRect, "EXP", mTextCNStyle);
                mTextCNStyle.normal.textColor = Color.green;
                Utility.outlineLabel(mExpRect, "+" + mRewardExp, mTextCNStyle);
            }

            // Both buttons report through onBtnClicked, and the menu button reports the same name
            // as the close button.
            if (GUI.Button(mPlayAgainRect, DataMgr.localString("playagain"), DataMgr.smallbtnStyle))
            {
                onBtnClicked("ScoreFrame_PlayAgain");
            }

            if (GUI.Button(mShowMenusRect, DataMgr.localString("showmenus"), DataMgr.smallbtnStyle))
            {
                onBtnClicked("ScoreFrame_Closed");
            }

            // Share rank is drawn greyed as a plain label, so it takes no clicks.
            GUI.color = Color.gray;
            GUI.Label(mShareRankRect, DataMgr.localString("sharerank"), DataMgr.smallbtnStyle);
            GUI.color = Color.white;
        }

        // The close button is drawn in both modes.
        if (GUI.Button(mCloseRect, string.Empty, DataMgr.btnCloseStyle))
        {
            onBtnClicked("ScoreFrame_Closed");
        }
    }
    /// <summary>
    /// Shows the loading popup and sends a relation request built from the grid's stored player id
    /// and the value 2; the grid cell itself is not changed here.
    /// </summary>
    void onFollowClicked(GridView.Grid g)
    {
        DataMgr.pop.showLoading();
        HttpServer.requestHttpsGet("relation", string.Format("{0};{1}", g.data.iValue, 2));
    }
    /// <summary>
    /// Adds the row's player to the chat block list, saves it and marks the player blocked. It then
    /// replaces column 6 of the same row with an Unblock cell wired to onUnblockPlayer, so each
    /// click toggles between the two handlers.
    /// </summary>
    void onBlockPlayer(GridView.Grid g)
    {
        Player ply = g.data.data as Player;
        DataMgr.addChatBlock(ply.id);
        DataMgr.saveChatBlocks();
        ply.blocked = true;

        mScoreView.setGrid(g.parent, 6, "Unblock", onUnblockPlayer, new GridView.Data(ply));
    }
    /// <summary>
    /// Mirror of onBlockPlayer: removes the player from the block list, saves it and restores the
    /// Block cell.
    /// </summary>
    void onUnblockPlayer(GridView.Grid g)
    {
        Player ply = g.data.data as Player;
        DataMgr.removeChatBlock(ply.id);
        DataMgr.saveChatBlocks();
        ply.blocked = false;

        mScoreView.setGrid(g.parent, 6, "Block", onBlockPlayer, new GridView.Data(ply));
    }
    public void addScoreItem(Player ply, PlayerTeam pt)
    {
        // Row colour: red for the red team, green for friends and the self blue for any other
        // team, each at half opacity.
        Color bc = DataMgr.selfBlue;
        if (PlayerTeam.Red == pt)
        {
            bc = Color.red;
        }
        else if (PlayerTeam.Friend == pt)
        {
            bc = Color.green;
        }
        bc.a = 0.5f;

        GridView.Row row = mScoreView.addRow(bc);

        mDatas.Add(ply.id, row);

        //ctry flag
        GridView.Corner cflag = new GridView.Corner();
        cflag.style.normal.background = DataMgr.ctryFlag(ply.ctry);

        // The clan and VIP corners stay null when the player has no clan name or a VIP level of 0
        // or less, which leaves those corners empty.
        GridView.Corner clan = null;
        if (!string.IsNullOrEmpty(ply.clanname))
        {
            clan = new GridView.Corner();
            clan.text = ply.clanname;
            clan.style.normal.textColor = Color.cyan;
        }

        GridView.Corner vip = null;
        if (ply.vip > 0)
        {
            vip = new GridView.Corner();
            vip.text = string.Format("VIP{0}", ply.vip);
            vip.style.normal.textColor = Color.yellow;
        }

        // i walks the columns in order, so each value lands at the index the constructor defined.
        int i = 0;
        mScoreView.setGrid(row, i++, DataMgr.rankIcon(ply.rank), new GridView.Data(ply.rank)).corner_lt = cflag;
        GridView.Grid g = mScoreView.setGrid(row, i++, ply.name, new GridView.Data(ply.name));
        g.corner_lt = clan;
        g.corner_rt = vip;
        mScoreView.setGrid(row, i++, ply.point.ToString(), new GridView.Data(ply.point));
        mScoreView.setGrid(row, i++, ply.death.ToString(), new GridView.Data(ply.death));
        mScoreView.setGrid(row, i++, ply.headshot.ToString(), new GridView.Data(ply.headshot));

        // Follow and block cells exist only online and only for other players, so the local
        // player's row has five cells. A player who is already a friend gets an empty follow cell
        // with no handler.
        if (DataMgr.gameServer.online && pt != PlayerTeam.Self)
        {
            if (!DataMgr.gameServer.myPlyData.isFriend(ply.id))
            {
                mScoreView.setGrid(row, i++, "+", onFollowClicked, new GridView.Data(ply.id));
            }
            else
            {
                mScoreView.setGrid(row, i++, string.Empty, null, new GridView.Data(ply.id));
            }

            if (ply.blocked)
            {
                mScoreView.setGrid(row, i++, "Unblock", onUnblockPlayer, new GridView.Data(ply));
            }
            else
            {
                mScoreView.setGrid(row, i++, "Block", onBlockPlayer, new GridView.Data(ply));
            }
        }

        // While the frame is hidden, sorting is left to onVisible.
        if (visible)
            mScoreView.sort();
    }
    /// <summary>
    /// Rewrites column 5 of every row against the current friend list, regardless of the online
    /// check addScoreItem applied when the row was created.
    /// </summary>
    public void refreshRelations()
    {
        foreach (var item in mDatas)
        {
            // The local player never gets a follow button, and neither does a player who is
            // already a friend. The row's key is the player's id, as addScoreItem sets column 5.
            if (item.Key != DataMgr.mainPlayer.id && !DataMgr.gameServer.myPlyData.isFriend(item.Key))
            {
                mScoreView.setGrid(item.Value, 5, "+", onFollowClicked, new GridView.Data(item.Key));
            }
            else
            {
                mScoreView.setGrid(item.Value, 5, string.Empty, null, new GridView.Data(item.Key));
            }
        }
    }
    /// <summary>
    /// Updates the colour and the three counters of an existing row. Ids without a row are ignored,
    /// and the rank, name, follow and block cells keep their values.
    /// </summary>
    public void updateScoreItem(Player ply, PlayerTeam pt)
    {
        GridView.Row row = null;
        if (!mDatas.TryGetValue(ply.id, out row))
            return;

        Color bc = DataMgr.selfBlue;
        if (PlayerTeam.Red == pt)
        {
            bc = Color.red;
        }
        else if (PlayerTeam.Friend == pt)
        {
            bc = Color.green;
        }
        bc.a = 0.5f;

        mScoreView.setRowBackColor(row, bc);
        mScoreView.setGrid(row, 2, ply.point.ToString(), new GridView.Data(ply.point));
        mScoreView.setGrid(row, 3, ply.death.ToString(), new GridView.Data(ply.death));
        mScoreView.setGrid(row, 4, ply.headshot.ToString(), new GridView.Data(ply.headshot));

        if (visible)
            mScoreView.sort();
    }
    /// <summary>
    /// Deletes the grid row and its id entry; an unknown id is ignored.
    /// </summary>
    public void removeScoreItem(int id)
    {
        GridView.Row row = null;
        if (!mDatas.TryGetValue(id, out row))
            return;

        mScoreView.deleteRow(row);

        mDatas.Remove(id);
    }
    /// <summary>
    /// Treats myPlyData.exp as already including rewardExp and animates the bar from the experience
    /// held before the reward. Example: exp 150, reward 50 and maxExp 200 give a start of 0.5 and a
    /// target of 0.75, reached after ten draws. After a level up the start can be negative, and the
    /// bar clamps it to 0.
    /// </summary>
    public void onGameOver(int rewardMoney, int rewardExp, bool levelup)
    {
        mode = Mode.gamed;
        mRewardMoney = rewardMoney;
        mRewardExp = rewardExp;

        int curExp = DataMgr.gameServer.myPlyData.exp - rewardExp;
        mExpBar.maxValue = DataMgr.gameServer.myPlyData.maxExp;
        mExpBar.setRate(curExp / mExpBar.maxValue, DataMgr.gameServer.myPlyData.exp / mExpBar.maxValue);

        // Builds the popup text from a localized congratulation, the localized name under key
        // level<N>name, and the level number in brackets.
        if (levelup)
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("CongratulationsLevelup") + DataMgr.localString("level" + DataMgr.gameServer.myPlyData.level + "name") + "[" + DataMgr.gameServer.myPlyData.level + "]";
        }
    }
}
