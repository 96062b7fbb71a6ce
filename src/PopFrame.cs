/*
 * One reusable modal popup, drawn with Unity's immediate-mode GUI, that can be a message box,
 * loading spinner, text-input form, server or clan list, purchase log, trade or bet dialog, PIN
 * pad or game-over summary. Each show method goes through show, which calls hide to wipe the
 * previous popup. It then sets the layout rect, adds buttons, which take their positions from that
 * layout, picks a Type and appends to mUserDatas the slots that type's draw method reads and
 * rewrites. draw issues GUI calls, so it must run from an OnGUI pass; it dispatches on the Type to
 * a shared sequence of dim mask, panel, title, body and button row. Button handlers read the
 * edited slots back through data(index) and close the popup with hide.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Holds the state of one popup at a time; showing any variant discards the buttons, texts and
/// slots of the one before it.
/// </summary>
public class PopFrame
{
    /// <summary>
    /// Selects which body draw renders; hide resets it to buttons, and each show method sets its
    /// own value after calling show.
    /// </summary>
    public enum Type
    {
        buttons,
        loading,
        loadframe,
        notification,
        createroom,
        inputname,
        inputpass,
	inputmail,
	inputnameid,
        serverlist,
        choicelist,
	changepass,
        joinclan,
        clanlist,
        gameover,
        purchases,
		renewitem,
		updateclient,
		pincode,
		tradeitem,
		betcoins,
    }

    /// <summary>
    /// Buttons in the order they were added, which is also their left-to-right order on screen;
    /// hide empties the list.
    /// </summary>
    ArrayList mButtons = new ArrayList();
    /// <summary>
    /// Per-popup slots whose meaning depends on their position and on the Type. A show method
    /// appends them in a fixed order, the matching draw method reads and rewrites them by index
    /// every frame, and handlers read them back through data. Because show calls hide first, index
    /// 0 is the first value appended after show.
    /// </summary>
    ArrayList mUserDatas = new ArrayList();
    string mTitleText = string.Empty;
    GUIStyle mTitleTextStyle = new GUIStyle();
    GUIStyle mContentTextStyle = new GUIStyle();
    string mContentText = string.Empty;
    string mLoadingText = string.Empty;
    string mHintTipText = string.Empty;
    /// <summary>
    /// Scaled by the current Rector factors; onResolutionChanged recomputes these three, and
    /// setLayout and addButton read them.
    /// </summary>
    public float titleHeight = 48f * Rector.yscale;
    public Vector2 buttonSize = new Vector2(128f * Rector.xscale, 48f * Rector.yscale);
    public float buttonPad = 48f * Rector.yscale;
    /// <summary>
    /// Sub-rects derived by setLayout from the popup rect; every draw method places its content
    /// relative to them.
    /// </summary>
    Rect mRect;
    Rect mMiddleRect;
    Rect mTitleRect;
    Rect mTitleTextRect;
    Rect mTitleCloseRect;
    Rect mContentRect;
    Rect mButtonsRect;
    Rect mLoadingRect;
    Rect mLoadTextRect;
    Rect mHintTextRect;
    /// <summary>
    /// draw does nothing while this is false; show sets it and hide clears it.
    /// </summary>
    bool mVisible;
    Type mType;
    /// <summary>
    /// Spinner rotation in degrees, advanced by the two loading draws and reset to 0 by hide and
    /// the loading show methods.
    /// </summary>
    float mLoadingAngle;
    /// <summary>
    /// Grid drawn only by the list types; the list show methods replace it, and an empty server
    /// list clears it and sets it to null.
    /// </summary>
    GridView mContentList;
    /// <summary>
    /// hide sets this to null, so a callback must be assigned after the show call it belongs to.
    /// </summary>
    public Action<PopFrame> onClose;

    /// <summary>
    /// Sets up the title style and a word-wrapping content style with rich text enabled, so content
    /// strings may carry markup tags.
    /// </summary>
    public PopFrame()
    {
        mTitleTextStyle.normal.textColor = Color.white;
        mTitleTextStyle.alignment = TextAnchor.MiddleLeft;
        mTitleTextStyle.font = DataMgr.sysFont;
        mTitleTextStyle.fontSize = Rector.fontSize(36);

        mContentTextStyle.normal.textColor = Color.white;
        mContentTextStyle.alignment = TextAnchor.MiddleLeft;
        mContentTextStyle.font = DataMgr.sysFont;
        mContentTextStyle.wordWrap = true;
        mContentTextStyle.fontSize = Rector.fontSize(22);
        mContentTextStyle.richText = true;

        // Default layout: half the screen wide, 40% of it high, centered; hide restores this same
        // rect.
        setLayout(Rector.rect(0f, 0f, Screen.width * 0.5f, Screen.height * 0.4f, GUIAlign.Center));
    }

    public Type type
    {
        get
        {
            return mType;
        }
    }

    /// <summary>
    /// Assigning through this setter localizes the text; show methods that write mTitleText
    /// directly store their text as given.
    /// </summary>
    public string titleText
    {
        set
        {
            mTitleText = value;
            mTitleText = DataMgr.localString(mTitleText);
        }
        get
        {
            return mTitleText;
        }
    }

    /// <summary>
    /// Stored as given, with no localization, unlike titleText.
    /// </summary>
    public string contentText
    {
        set
        {
            mContentText = value;
        }
        get
        {
            return mContentText;
        }
    }

    /// <summary>
    /// Drawn only by the loading type, at the bottom right of the screen area.
    /// </summary>
    public string hintText
    {
        set
        {
            mHintTipText = value;
        }
        get
        {
            return mHintTipText;
        }
    }

    /// <summary>
    /// Recomputes the scaled sizes before calling setLayout, because setLayout reads titleHeight
    /// and buttonSize. Any custom rect set by a show method is replaced by the default one, and
    /// buttons already added keep their earlier rects, since only addButton positions them.
    /// </summary>
    public void onResolutionChanged()
    {
        titleHeight = 48f * Rector.yscale;
        buttonSize = new Vector2(128f * Rector.xscale, 48f * Rector.yscale);
        buttonPad = 48f * Rector.yscale;
        mTitleTextStyle.fontSize = Rector.fontSize(36);
        mContentTextStyle.fontSize = Rector.fontSize(22);
        setLayout(Rector.rect(0f, 0f, Screen.width * 0.5f, Screen.height * 0.4f, GUIAlign.Center));
    }

    /// <summary>
    /// Splits the popup rect into a title band of titleHeight at the top, a content area 80% as
    /// wide and centered, and a middle panel with the content's height but the full width. For a
    /// 960x432 rect with scale factors of 1, the content height is 432 - 48 - 48 - 20 = 316, and
    /// its top sits 53 below the rect's top, which leaves room for the button row at the bottom.
    /// </summary>
    public void setLayout(Rect rect)
    {
        mRect = rect;

        mTitleRect = rect;
        mTitleRect.height = titleHeight;

        mContentRect = rect;
        mContentRect.width = rect.width * 0.8f;
        mContentRect.height = rect.height - titleHeight - buttonSize.y - 20f * Rector.yscale;
        // Centering first fixes x for the narrower width; the next line then overrides only y to
        // put the area just below the title band.
        mContentRect.center = rect.center;
        mContentRect.y = rect.y + titleHeight + 5f * Rector.yscale;

        // Keeps the content area's vertical span and center but takes the full title width, giving
        // the inner panel that drawBackground paints.
        mMiddleRect = mContentRect;
        mMiddleRect.width = mTitleRect.width;
        mMiddleRect.center = mContentRect.center;

        mTitleCloseRect = Rector.scaleRect(-5f, 0f, 32f, 32f, mTitleRect, GUIAlign.Right);
        mTitleCloseRect = Rector.bigSquareRect(mTitleCloseRect);

        mTitleTextRect = Rector.scaleRect(5f, 0f, 256f, 44f, mTitleRect, GUIAlign.Left);

        // The spinner is centered in the popup rect, so for the load frame, which lays out over
        // DataMgr.screenRect, it lands at the center of that rect.
        mLoadingRect = Rector.scaleRect(0f, 0f, 32f, 32f, rect, GUIAlign.Center);
        mLoadingRect = Rector.bigSquareRect(mLoadingRect);

        // The loading text band spans the screen width and is placed against mLoadingRect just
        // under the spinner; the hint band is placed with GUIAlign.RightBottom and no parent rect.
        mLoadTextRect = Rector.rect(0f, -10f * Rector.yscale, Screen.width, 40f * Rector.yscale, mLoadingRect, GUIAlign.Bottom, GUIAlign.Top);
        mHintTextRect = Rector.rect(-10 * Rector.xscale, -10 * Rector.yscale, Screen.width, 14f, GUIAlign.RightBottom);
    }

    /// <summary>
    /// Localizes the label, creates the button on the bottom row of the current popup rect, then
    /// re-centers the whole row. Call order therefore sets left-to-right order, and setLayout must
    /// run before a popup's first addButton. With three buttons 128 wide and a 48 gap, the row is
    /// 3*128 + 2*48 = 480 wide and starts 240 left of center, so the buttons sit at center-240,
    /// center-64 and center+112.
    /// </summary>
    public void addButton(string text, Action<Button> handler)
    {
        text = DataMgr.localString(text);
        Button button = new Button(text, handler);
        // y puts the button's bottom 10 scaled units above the popup rect's bottom; x is set by
        // the loop below.
        button.rect = new Rect(0f, mRect.y + mRect.height - 10f * Rector.yscale - buttonSize.y, buttonSize.x, buttonSize.y);
        mButtons.Add(button);

        float width = mButtons.Count * buttonSize.x + (mButtons.Count - 1) * buttonPad;
        float x = mRect.center.x - width * 0.5f;
        for (int i = 0; i < mButtons.Count; i++)
        {
            (mButtons[i] as Button).rect.x = x;
            x += buttonSize.x + buttonPad;
        }
    }

    public void update() { }

    /// <summary>
    /// Renders one frame of the popup. Each type branch first draws the dim mask. Apart from the
    /// two loading types, it then draws the panel, title, that type's body and the button row, and
    /// returns, so only one branch runs per frame.
    /// </summary>
    public void draw()
    {
        // Nothing is drawn, not even the mask, until a show method has run.
        if (!mVisible) return;
        if (mType == Type.buttons)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            return;
        }
        if (mType == Type.loading)
        {
            drawBackMask();
            drawLoading();
            return;
        }

        if (mType == Type.loadframe)
        {
            drawBackMask();
            drawLoadFrame();
            return;
        }

        if (mType == Type.notification)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            return;
        }

        if (mType == Type.createroom)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawCreateRoom();
            drawButtons();
            return;
        }

        if (mType == Type.inputname)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawInputName();
            drawButtons();
            return;
        }

	if (mType == Type.joinclan)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawJoinClan();
            drawButtons();
            return;
        }

        if (mType == Type.inputpass)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawInputPass();
            drawButtons();
            return;
        }

	if(mType == Type.inputmail)
	{
            drawBackMask();
            drawBackground();
            drawTitle();
            drawInputMail();
            drawButtons();
            return;
	}

	if(mType == Type.inputnameid)
	{
            drawBackMask();
            drawBackground();
            drawTitle();
            drawInputNameID();
            drawButtons();
            return;
	}

        if (mType == Type.serverlist)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            // The grid is drawn after the buttons so it paints over the content area; for an empty
            // server list it is null, and only the content message shows.
            if (mContentList != null)
                mContentList.onGUI();
            return;
        }

        if (mType == Type.clanlist)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            if (mContentList != null)
                mContentList.onGUI();
            return;
        }

        if (mType == Type.choicelist)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            if (mContentList != null)
                mContentList.onGUI();
            return;
        }

	if (mType == Type.changepass)
	{
	    drawBackMask();
	    drawBackground();
	    drawTitle();
	    drawChangePass();
	    drawButtons();
	    return;
	}

        if (mType == Type.gameover)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawGameOver();
            drawButtons();
            return;
        }

        if (mType == Type.purchases)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            if (mContentList != null)
                mContentList.onGUI();
            return;
        }
		
		if (mType == Type.renewitem)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            return;
		}

		if (mType == Type.updateclient)
        {
            drawBackMask();
            drawBackground();
            drawTitle();
            drawContent();
            drawButtons();
            return;
		}

    if (mType == Type.pincode)
    {
      drawBackMask();
      drawBackground();
      drawTitle();
      drawPinCode();
      drawButtons();
      return;
    }

		if (mType == Type.tradeitem)
		{
			drawBackMask();
			drawBackground();
			drawTitle();
			drawTradeItem();
			drawButtons();
			return;
		}

		if (mType == Type.betcoins)
		{
			drawBackMask();
			drawBackground();
			drawTitle();
			drawBetCoins();
			drawButtons();
			return;
		}
    }

    public bool isVisible
    {
        get
        {
            return mVisible;
        }
    }

    /// <summary>
    /// Handler for the no and cancel buttons: it closes the popup through hide, which also empties
    /// the button list that drawButtons is iterating.
    /// </summary>
    public void defaultCallback(Button btn)
    {
        hide();
    }

    /// <summary>
    /// Resets every per-popup field to the constructor's defaults: slots, buttons, texts, type,
    /// spinner angle, title color and layout. It drops onClose without calling it.
    /// </summary>
    public void hide()
    {
        mUserDatas.Clear();
        mButtons.Clear();
        mVisible = false;
        mContentText = string.Empty;
        mTitleText = string.Empty;
        mLoadingText = string.Empty;
        mHintTipText = string.Empty;
        mType = Type.buttons;
        mLoadingAngle = 0f;
        mTitleTextStyle.normal.textColor = Color.white;
        setLayout(Rector.rect(0f, 0f, Screen.width * 0.5f, Screen.height * 0.4f, GUIAlign.Center));
        onClose = null;
    }

    /// <summary>
    /// Every show variant starts here, so nothing from an earlier popup survives; callers then set
    /// the layout, buttons, type and slots in that order.
    /// </summary>
    void show()
    {
        hide();
        mVisible = true;
    }

    /// <summary>
    /// Puts obj in slot 0, where handlers read it back with data(0).
    /// </summary>
    void show(object obj)
    {
    	show();
	mUserDatas.Add(obj);
    }

    /// <summary>
    /// Message popup whose only button closes it. The caller sets title and content through the
    /// properties after this call, since show clears them.
    /// </summary>
    public void showNO()
    {
        show();
        mType = Type.buttons;
        addButton("no", defaultCallback);
    }

    public void showOK()
    {
        show();
        mType = Type.buttons;
        addButton("ok", defaultCallback);
    }

    /// <summary>
    /// The handler replaces the default close, so it must call hide itself if the popup should go
    /// away.
    /// </summary>
    public void showOK(Action<Button> handler)
    {
        show();
        mType = Type.buttons;
        addButton("ok", handler);
    }

    public void showOKNO(Action<Button> handler)
    {
        show();
        mType = Type.buttons;
        addButton("ok", handler);
        addButton("no", defaultCallback);
    }

    /// <summary>
    /// Same buttons as showOKNO but with no on the left, because addButton order sets screen order.
    /// </summary>
    public void showNOOK(Action<Button> handler)
    {
        show();
        mType = Type.buttons;
        addButton("no", defaultCallback);
        addButton("ok", handler);
    }

    /// <summary>
    /// Adds both ok and no, like showOKNO(obj, handler), with obj in slot 0.
    /// </summary>
    public void showOK(object obj, Action<Button> handler)
    {
        show(obj);
        mType = Type.buttons;
        addButton("ok", handler);
        addButton("no", defaultCallback);
    }	

    public void showOKNO(object obj, Action<Button> handler)
    {
        show(obj);
        mType = Type.buttons;
        addButton("ok", handler);
        addButton("no", defaultCallback);
    }

    public void showLoading() { showLoading(0.1f); }

    /// <summary>
    /// Shows the dimmed spinner with the first loading text; drawLoading later swaps the text on a
    /// timer. There are no buttons, so the popup stays until hide is called.
    /// </summary>
    public void showLoading(float spd)
    {
        show();
        mType = Type.loading;
        mLoadingAngle = 0f;
        mLoadingText = DataMgr.localString("LoadingText1");
    }

    /// <summary>
    /// Same as showLoading, with obj kept in slot 0.
    /// </summary>
    public void showLoading(float spd, object obj)
    {
        show(obj);
        mType = Type.loading;
        mLoadingAngle = 0f;
        mLoadingText = DataMgr.localString("LoadingText1");
    }

    /// <summary>
    /// Lays out over DataMgr.screenRect so the spinner and its text are centered on it.
    /// </summary>
    public void showLoadFrame()
    {
        show();
        setLayout(DataMgr.screenRect);
        mType = Type.loadframe;
        mLoadingAngle = 0f;
        // Random.Range with int bounds excludes the upper bound, so the key suffix runs from 0 to
        // loadingTextNum - 1.
        mLoadingText = DataMgr.localString("LoadingText" + UnityEngine.Random.Range(0, DataMgr.loadingTextNum));
    }

    /// <summary>
    /// addButton here uses the default layout left by hide. Title and content are stored as given,
    /// and drawTitle shows the localized Confirm if the title is empty.
    /// </summary>
    public void showNotification(string title, string str, Action<Button> handler)
    {
        show();
        addButton("ok", handler);
        mType = Type.notification;
        mTitleText = title;
        mContentText = str;
    }

    /// <summary>
    /// Builds a grid from HttpHandler.servers and returns how many servers are version-compatible.
    /// Compatible servers get a Join cell bound to join, and sortInverse runs on them. Incompatible
    /// servers are appended after that call with an empty Join cell. Pings are read from UDPPinger
    /// for the ping column and its color.
    /// </summary>
    public int showServerList(Action<Button> refresh, Action<GridView.Grid> join)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.8f, Screen.height * 0.6f, GUIAlign.Center);
        setLayout(rect);
        addButton("Cancel", defaultCallback);
        addButton("Refresh", refresh);
        mType = Type.serverlist;

        // With no servers, a message replaces the grid, and any grid from an earlier call is
        // cleared and dropped so draw skips it. The title stays empty, so drawTitle shows Confirm.
        if (HttpHandler.servers.Count == 0)
        {
            mContentText = HttpHandler.errorMessage + ":" + HttpServer.url;
            mContentText = DataMgr.localString("ServerIsInvalidNow");
            if (mContentList != null)
            {
                mContentList.clear();
                mContentList = null;
            }
            return 0;
        }

        mTitleText = DataMgr.localString("chooseserver");
        // The grid keeps the full width of the layout rect but takes the vertical span of the
        // content area that setLayout just computed for it.
        rect.y = mContentRect.y;
        rect.height = mContentRect.height;
        mContentList = new GridView();
        mContentList.titleHeight = 52 * Rector.yscale;
        mContentList.rowHeight = 52 * Rector.yscale;
        mContentList.gridPads = new Vector2(0f, 10 * Rector.yscale);
        mContentList.addColumn("Server", "SERVER9SERVER9");
        mContentList.addColumn("Version");
        mContentList.addColumn("Ping", 80f);
        mContentList.addColumn("Join", 120f);

        mContentList.setLayout(rect);
        // Index 2 is the Ping column, counting Server, Version, Ping and Join from 0.
        mContentList.setSortIndex(2);

        int count = 0;
        foreach(GameSvr svr in HttpHandler.servers)
        {
            float pingValue = UDPPinger.ping(svr.key);
            int col = 0;
            string version = Utility.verString(svr.verCode);
            // A server is compatible when its version string appears in
            // DataMgr.compatibleVersions; only those raise the returned count.
            if(DataMgr.compatibleVersions.Contains(version))
            {
                count++;
                GridView.Row row = mContentList.addRow();
                mContentList.setGrid(row, col++, svr.name, new GridView.Data(svr.name));
                mContentList.setGrid(row, col++, Utility.verString(svr.verCode), new GridView.Data(svr.verCode));
                mContentList.setGrid(row, col++, DataMgr.pingIcon, new GridView.Data(pingValue));
                mContentList.setGrid(row, col++, "Join", join, new GridView.Data(svr.key));
                // Pings over 2000 are gray. Below that, the color runs from green toward red by
                // pingValue / worstPing, and Color.Lerp clamps that ratio to 0..1. With a
                // worstPing of 1000, a ping of 250 is a quarter of the way to red, and any ping
                // from 1000 to 2000 is full red.
                row.grids[2].col = pingValue > 2000f ? Color.gray : Color.Lerp(Color.green, Color.red, pingValue / DataMgr.worstPing);
            }
        }

        // At this point the grid holds only compatible rows; the second loop adds the rest
        // afterwards.
        mContentList.sortInverse();

        foreach(GameSvr svr in HttpHandler.servers)
        {
            float pingValue = UDPPinger.ping(svr.key);
            int col = 0;
            string version = Utility.verString(svr.verCode);
            if(!DataMgr.compatibleVersions.Contains(version))
            {
                GridView.Row row = mContentList.addRow();
                mContentList.setGrid(row, col++, svr.name, new GridView.Data(svr.name));
                mContentList.setGrid(row, col++, Utility.verString(svr.verCode), new GridView.Data(svr.verCode));
                mContentList.setGrid(row, col++, DataMgr.pingIcon, new GridView.Data(pingValue));
                // Incompatible servers get an empty Join cell with no handler, but keep their key
                // as the cell's data.
                mContentList.setGrid(row, col++, string.Empty, new GridView.Data(svr.key));
                row.grids[2].col = pingValue > 2000f ? Color.gray : Color.Lerp(Color.green, Color.red, pingValue / DataMgr.worstPing);
            }
        }
        return count;
    }

    /// <summary>
    /// Lists DataMgr.gameServer.clans in a taller popup with a Join column, sorted on column 1, the
    /// member column.
    /// </summary>
    public void showClanList(Action<Button> refresh, Action<GridView.Grid> join)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.8f, GUIAlign.Center);
        setLayout(rect);
        addButton("Cancel", defaultCallback);
        addButton("Refresh", refresh);
        mType = Type.clanlist;

        // rect starts from mRect, the layout just applied, and then takes the content area's
        // vertical span.
        rect = mRect;
        rect.y = mContentRect.y;
        rect.height = mContentRect.height;
        mContentList = new GridView();
        mContentList.titleHeight = 52 * Rector.yscale;
        mContentList.rowHeight = 52 * Rector.yscale;
        mContentList.gridPads = new Vector2(10 * Rector.xscale, 0f);
        mContentList.addColumn("Clan", "wwwwwwwwww");
        mContentList.addColumn("P./M.", "99/99");
        mContentList.addColumn("W-D-L");
        mContentList.addColumn("Join", 100f);
        mContentList.setLayout(rect);
        mContentList.setSortIndex(1);

        for (int i = 0; i < DataMgr.gameServer.clans.Count; i++)
        {
            int col = 0;
            Clan clan = DataMgr.gameServer.clans[i] as Clan;
            GridView.Row row = mContentList.addRow();
            mContentList.setGrid(row, col++, clan.name, new GridView.Data(clan.name));
            // The member column shows num/capacity but its data, which sorting uses, is num alone;
            // the record column's data is the win count.
            mContentList.setGrid(row, col++, string.Format("{0}/{1}", clan.num, clan.capacity), new GridView.Data(clan.num));
            mContentList.setGrid(row, col++, string.Format("{0}/{1}/{2}", clan.win, clan.draw, clan.lose), new GridView.Data(clan.win));
            mContentList.setGrid(row, col++, "Join", join, new GridView.Data(null));
        }
        mContentList.sort();
    }

    /// <summary>
    /// Shows the purchase records kept in PlayerPrefs under Purchases, one row each, with only an
    /// OK button that closes the popup.
    /// </summary>
    public void showPurchases()
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.8f, Screen.height * 0.8f, GUIAlign.Center);
        setLayout(rect);
        addButton("OK", defaultCallback);
        mType = Type.purchases;

        rect = mRect;
        rect.y = mContentRect.y;
        rect.height = mContentRect.height;
        mContentList = new GridView();
        mContentList.titleHeight = 64 * Rector.yscale;
        mContentList.rowHeight = 72 * Rector.yscale;
        mContentList.gridPads = new Vector2(15 * Rector.xscale, 0f);
        mContentList.addColumn("NO.", "B0718105802753947999");
        mContentList.addColumn("information", "success;0001;1;14/07/18-10:58");
        mContentList.addColumn("result", "wwwwww");

        mContentList.setLayout(rect);

        // Split with a char array breaks on every '#' and every '=' character, and
        // RemoveEmptyEntries drops the empty pieces between adjacent separators. A missing key
        // gives an empty string and no rows.
        string[] values = (PlayerPrefs.HasKey("Purchases") 
			? PlayerPrefs.GetString("Purchases") : string.Empty).Split("#=#".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < values.Length; i++)
        {
            int col = 0;
            // Fields are separated by semicolons, and indices 0 and 2 to 6 are read, so a record
            // with fewer than seven fields throws IndexOutOfRangeException.
            string[] val = values[i].Split(";".ToCharArray());
            GridView.Row row = mContentList.addRow();
            mContentList.setGrid(row, col++, val[4], new GridView.Data(val[4]));
            mContentList.setGrid(row, col++, string.Format("{0} {1} {2} {3}", val[0], val[2], val[3], val[6]), new GridView.Data(val[4]));
            mContentList.setGrid(row, col++, val[5], new GridView.Data(val[5]));
        }
    }

    /// <summary>
    /// Offers no plus one paid button for each price above zero, [M] for mi first and then [G] for
    /// money; with both at zero, only no is shown. No slots are added, so a handler learns the
    /// choice from which button called it.
    /// </summary>
    public void showActionWithMoney(Action<Button> upgradeByMi, Action<Button> upgradeByMoney, string str, int mi, int money)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.48f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);

        if (mi > 0)
        {
            addButton(string.Format("{0}[M]", mi), upgradeByMi);
        }

        if(money > 0)
        {
            addButton(string.Format("{0}[G]", money), upgradeByMoney);
        }

        mType = Type.renewitem;
        mTitleText = DataMgr.localString("Confirm");
        mContentText = DataMgr.localString(str);
        
    }

    /// <summary>
    /// Same buttons and texts as showActionWithMoney: [M] for mi, then [G] for money, each only
    /// when above zero.
    /// </summary>
    public void showUpgradeBag(Action<Button> upgradeByMi, Action<Button> upgradeByMoney, string str, int mi, int money)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.48f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);

        if (mi > 0)
        {
            addButton(string.Format("{0}[M]", mi), upgradeByMi);
        }

        if(money > 0)
        {
            addButton(string.Format("{0}[G]", money), upgradeByMoney);
        }

        mType = Type.renewitem;
        mTitleText = DataMgr.localString("Confirm");
        mContentText = DataMgr.localString(str);
        
    }

    /// <summary>
    /// Here the [G] button comes before [M]. Slot 0 holds the item and slot 1 its day value for the
    /// handlers, and the content names the duration through Utility.timeToString.
    /// </summary>
    public void showRenewItem(Action<Button> moneybuy, Action<Button> mibuy, Item item, PropData prop)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.48f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);

        if (item.money > 0)
        {
            addButton(string.Format("{0}[G]", item.money), moneybuy);
        }

        if (item.mi > 0)
        {
            addButton(string.Format("{0}[M]", item.mi), mibuy);
        }

        mType = Type.renewitem;
        mTitleText = string.Format("{0} [{1}]", DataMgr.localString("renew"), prop.localName);
        mContentText = string.Format("{0} [{1}] {2}?",
            DataMgr.localString("renew"), prop.localName, Utility.timeToString(item.day));

        mUserDatas.Add(item);
        mUserDatas.Add(item.day);
    }
    /// <summary>
    /// Same buttons and slots as showRenewItem; the localized content string is used as a format
    /// string, with the prop name as {0}.
    /// </summary>
    public void showBuyVIPCard(Action<Button> moneybuy, Action<Button> mibuy, Item item, PropData prop)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.48f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);

        if (item.money > 0)
        {
            addButton(string.Format("{0}[G]", item.money), moneybuy);
        }

        if (item.mi > 0)
        {
            addButton(string.Format("{0}[M]", item.mi), mibuy);
        }

        mType = Type.renewitem;
        mTitleText = DataMgr.localString("Confirm") ;
        mContentText = string.Format(DataMgr.localString("needavipcard[{0}]wanttobuyonenow?"), prop.localName);

        mUserDatas.Add(item);
        mUserDatas.Add(item.day);
    }

    /// <summary>
    /// Builds a single apply button whose label lists both prices, or one of them, or reads OK when
    /// neither is above zero. For mprice 50 and sprice 0 the label is 50[M]. The flag code goes
    /// into slot 0.
    /// </summary>
    public void showApplyClanFlag(Action<Button> apply, int mprice, int sprice, long flagCode)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.48f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
        // Only prices above zero appear; a zero or negative price is left out of the label.
        if (mprice > 0 && sprice > 0)
        {
            addButton(string.Format("{0}[M]{1}[G]", mprice, sprice), apply);
        }
        else if (mprice > 0)
        {
            addButton(string.Format("{0}[M]", mprice), apply);
        }
        else if (sprice > 0)
        {
            addButton(string.Format("{0}[G]", sprice), apply);
        }
        else
        {
            addButton("OK", apply);
        }

        mType = Type.renewitem;
        mTitleText = DataMgr.localString("Confirm");
        mContentText = DataMgr.localString("doyouwanttoapplycurrentflagsettings");
        mUserDatas.Add(flagCode);
		
    }
	
    /// <summary>
    /// Update prompt with up to three buttons. Slot 0 holds the store URL and slot 1 the share URL,
    /// read from server config, for the handlers.
    /// </summary>
    public void showUpdateClient(Action<Button> storeUpdate, Action<Button> shareUpdate, Action<Button> back)
    {	
	string storeUrl = string.Empty;
	string shareUpdateUrl = string.Empty;
        // DataMgr.pop is hidden before this popup is built; show below then hides this instance
        // too.
        DataMgr.pop.hide();
	storeUrl = "https://play.google.com/store/apps/details?id=com.example.app";
		
	shareUpdateUrl = DataMgr.serverConfig.stringValue("andAllUpdateUrl");

        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.48f, GUIAlign.Center);
        setLayout(rect);
		
	// Buttons run left to right in the order added: later, share, store. The later button appears
	// only when back is given, and the share button only when the config holds a share URL.
	if (back != null)
	    addButton(DataMgr.localString("laterupdate"), back);
	
	if (!string.IsNullOrEmpty(shareUpdateUrl))
	   addButton(DataMgr.localString("shareupdate"), shareUpdate);
		
	if(!string.IsNullOrEmpty(storeUrl))
	   addButton(DataMgr.localString("storeUpdate"), storeUpdate);

        mType = Type.updateclient;
        mTitleText = DataMgr.localString("Confirm");
        mContentText = DataMgr.localString("havenewversionupdate");
        mUserDatas.Add(storeUrl);
        mUserDatas.Add(shareUpdateUrl);
    }
    /// <summary>
    /// Opens the room form with defaults in eight slots that drawCreateRoom edits each frame. Slots
    /// 0, 4 and 7 are indices into the maps, modes and sub-modes, and slots 2 and 3 are indices
    /// into DataMgr.roomValidPlys and roomValidTimes, not counts.
    /// </summary>
    public void showCreateRoom(Action<Button> handler, bool clanMatch)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.65f, Screen.height * 0.55f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
        addButton("ok", handler);
        mType = Type.createroom;
        mTitleText = DataMgr.localString ("createroom");
        mUserDatas.Add(0);//map
        mUserDatas.Add(string.Empty);//pass
        mUserDatas.Add(1);//max ply
        mUserDatas.Add(1);//max time
        mUserDatas.Add(0);//mode
        mUserDatas.Add(clanMatch);//clan match
        mUserDatas.Add(DataMgr.randomRoomName);//roomName
	mUserDatas.Add (0);//subMode
    }

    /// <summary>
    /// Slot 0 is the text being typed, slot 1 the maximum length passed to GUI.TextField, and slot
    /// 2 whether the text is filtered to ASCII letters and digits.
    /// </summary>
    public void showInputName(Action<Button> handler, int len, bool onlyLettersAndNumbers)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
        addButton("ok", handler);
        mType = Type.inputname;
        mTitleText = DataMgr.localString("InputName");
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(len);
        mUserDatas.Add(onlyLettersAndNumbers);
    }

    /// <summary>
    /// Same slots as showInputName, with a middle button that runs act1.
    /// </summary>
    public void showJoinClan(Action<Button> act1, Action<Button> act2, int len, bool onlyLettersAndNumbers)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
	addButton("clanlist", act1);
        addButton("ok", act2);
        mType = Type.joinclan;
        mTitleText = DataMgr.localString("InputName");
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(len);
        mUserDatas.Add(onlyLettersAndNumbers);
    }

    /// <summary>
    /// Slot 0 is the nickname and slot 1 the numeric ID; unlike showInputName, the length caps are
    /// fixed in drawInputNameID.
    /// </summary>
    public void showInputNameID(Action<Button> handler, bool onlyLettersAndNumbers)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
        addButton("ok", handler);
        mType = Type.inputnameid;
        mTitleText = DataMgr.localString("InputNameID");
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(onlyLettersAndNumbers);
    }

    /// <summary>
    /// Slot 0 keeps roomID for the handler; slot 1 is the password typed in drawInputPass.
    /// </summary>
    public void showInputPass(int roomID, Action<Button> handler)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
        addButton("ok", handler);
        mType = Type.inputpass;
        mTitleText = DataMgr.localString("inputpass");
        mUserDatas.Add(roomID);
        mUserDatas.Add(string.Empty);
    }

    /// <summary>
    /// Slot 0 starts with the given address, so the field opens prefilled.
    /// </summary>
    public void showInputMail(string mail, Action<Button> handler)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
        addButton("ok", handler);
        mType = Type.inputmail;
        mTitleText = DataMgr.localString("inputmail");
        mUserDatas.Add(mail);
    }

    /// <summary>
    /// Slot 0 is the current password and slot 1 the new one, both edited by drawChangePass.
    /// </summary>
    public void showChangePass(Action<Button> handler)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
        setLayout(rect);
        addButton("no", defaultCallback);
        addButton("ok", handler);
        mType = Type.changepass;
        mTitleText = DataMgr.localString("inputpass");
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
    }

    /// <summary>
    /// Slots are: 0 prop, 1 sale, 2 max count, 3 chosen count (starting at max), 4 and 5 the [M]
    /// and [G] asking totals, 6 and 7 the fee factors. With mprice 20 and max 5, slot 4 starts at
    /// 100.
    /// </summary>
    public void showTradeItem(Action<Button> handler, PropData prop, Saleable sale, int max)
    {
        show();
		Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
		setLayout(rect);
		addButton("no", defaultCallback);
		addButton("ok", handler);
		mType = Type.tradeitem;
		mTitleText = string.Format("{0} [{1}]", DataMgr.localString("Sale"), prop.localName);
        mUserDatas.Add(prop);
        mUserDatas.Add(sale);
        mUserDatas.Add(max);//max
        mUserDatas.Add(max);//count
        mUserDatas.Add(sale.mprice * max);
        mUserDatas.Add(sale.sprice * max);
        // The fee factors are parsed from server config strings, dot-decimal whatever the
        // device's culture. float.Parse throws if the config key holds no valid number.
        mUserDatas.Add(float.Parse(DataMgr.serverConfig.stringValue("marketmfactor"), CultureInfo.InvariantCulture));
        mUserDatas.Add(float.Parse(DataMgr.serverConfig.stringValue("marketsfactor"), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Slots 0 to 3 hold the minimum and maximum bets per currency, 4 and 5 the fee factors, and 6
    /// and 7 the current bets, which start at the minimums and are changed by drawBetCoins.
    /// </summary>
    public void showBetCoins(Action<Button> handler, int minMBet, int minSBet, int maxMBet, int maxSBet)
    {
        show();
		Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
		setLayout(rect);
		addButton("no", defaultCallback);
		addButton("ok", handler);
		mType = Type.betcoins;
		mTitleText = DataMgr.localString("Bet");
        mUserDatas.Add(minMBet);
        mUserDatas.Add(minSBet);
        mUserDatas.Add(maxMBet);
        mUserDatas.Add(maxSBet);
        mUserDatas.Add(float.Parse(DataMgr.serverConfig.stringValue("marketmfactor"), CultureInfo.InvariantCulture));
        mUserDatas.Add(float.Parse(DataMgr.serverConfig.stringValue("marketsfactor"), CultureInfo.InvariantCulture));
        mUserDatas.Add(minMBet);
        mUserDatas.Add(minSBet);
    }

    /// <summary>
    /// PIN pad popup: slots 0 to 5 start empty for the digits and slot 6 starts at 0 for the count
    /// that drawPinCode keeps.
    /// </summary>
    public void showVerifyEmail(Action<Button> resend, Action<Button> verify)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.50f, GUIAlign.Center);
        setLayout(rect);
        mType = Type.pincode;
        mTitleText = string.Format("{0} {1} {2}", DataMgr.localString("input"), DataMgr.localString("verification"), DataMgr.localString("code"));
        addButton("no", defaultCallback);
        addButton("resend", resend);
        addButton("verify", verify);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(0);
    }

    /// <summary>
    /// Same seven PIN slots; the last button reads unlock or lock depending on whether the player's
    /// bag is locked when the popup opens.
    /// </summary>
    public void showUnlockBag(Action<Button> reset, Action<Button> ok)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.50f, GUIAlign.Center);
        setLayout(rect);
        mType = Type.pincode;
        mTitleText = string.Format("{0} {1}", DataMgr.localString("input"), DataMgr.localString("2ndPassword"));
        addButton("no", defaultCallback);
        addButton("forget?", reset);
        addButton(DataMgr.gameServer.myPlyData.bagLocked ? "unlock" : "lock", ok);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(0);
    }

    /// <summary>
    /// Same seven PIN slots, with clearkey as the action button.
    /// </summary>
    public void showClearLockKey(Action<Button> reset, Action<Button> ok)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.50f, GUIAlign.Center);
        setLayout(rect);
        mType = Type.pincode;
        mTitleText = string.Format("{0} {1}", DataMgr.localString("input"), DataMgr.localString("2ndPassword"));
        addButton("no", defaultCallback);
        addButton("forget?", reset);
        addButton("clearkey", ok);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(string.Empty);
        mUserDatas.Add(0);
    }

    /// <summary>
    /// Shows the result in the title with three action buttons, and stores data in slot 0 for
    /// drawGameOver.
    /// </summary>
    public void showGameOver(GameOverData data, Action<Button> menus, Action<Button> score, Action<Button> again)
    {
        show();
        Rect rect = Rector.rect(0f, 0f, Screen.width * 0.55f, Screen.height * 0.45f, GUIAlign.Center);
        setLayout(rect);
        addButton("showmenus", menus);
        addButton("showscore", score);
        addButton("playagain", again);

        string resultTxt = DataMgr.localString("Game Over");
        Color resultColor = Color.yellow;

        // In a team match, winner 0 or below means DRAW, the player's own team means WIN, and
        // anything else LOSE; other matches keep Game Over in yellow. The color goes into the
        // title style, and hide sets it back to white.
        if(DataMgr.gameServer.myPlyData.room.isTeamMatch())
        {
            if (data.winner <= 0)
            {
                resultTxt = DataMgr.localString("DRAW");
                resultColor = Color.cyan;
            }
            else if (data.winner == DataMgr.gameServer.myPlyData.team)
            {
                resultTxt = DataMgr.localString("WIN");
                resultColor = Color.yellow;
            }
            else
            {
                resultTxt = DataMgr.localString("LOSE");
                resultColor = Color.white;
            }
        }

        mType = Type.gameover;
        mTitleText = resultTxt;
        mTitleTextStyle.normal.textColor = resultColor;
        mUserDatas.Add(data);
    }

    /// <summary>
    /// Appends after the slots the show method created, so its index is that method's slot count,
    /// for example 8 after showCreateRoom.
    /// </summary>
    public void addData(object obj)
    {
        mUserDatas.Add(obj);
    }

    /// <summary>
    /// Indexes mUserDatas directly; an index past the current popup's slots, or any index after
    /// hide, throws ArgumentOutOfRangeException.
    /// </summary>
    public object data(int index)
    {
        return mUserDatas[index];
    }

    public class Content
    {

    }

    /// <summary>
    /// A button of the bottom row; addButton assigns and moves its rect.
    /// </summary>
    public class Button
    {
        Action<Button> mOnClickedHandler;
        string mText = string.Empty;
        public Rect rect;

        public Button(string text, Action<Button> handler)
        {
            mText = text;
            mOnClickedHandler = handler;
        }

        /// <summary>
        /// Calls the handler on the frame Utility.priceButton reports a click; the handler runs
        /// inside drawButtons' loop.
        /// </summary>
        public void draw()
        {
            if (Utility.priceButton(rect, mText, DataMgr.smallbtnStyle))
                mOnClickedHandler(this);
        }
    }

    /// <summary>
    /// Dims everything behind the popup; GUI.color is set back to white so later draws are not
    /// tinted.
    /// </summary>
    void drawBackMask()
    {
        GUI.color = DataMgr.halfDark;
        GUI.DrawTexture(DataMgr.screenRect, DataMgr.blackBack);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Paints the outer panel and the inner middle panel with the same translucent gray, then
    /// restores GUI.color.
    /// </summary>
    void drawBackground()
    {
        GUI.color = DataMgr.darkGrayAlpha;
        GUI.Box(mRect, string.Empty, DataMgr.boxStyle);
        GUI.color = DataMgr.darkGrayAlpha;
        GUI.Box(mMiddleRect, string.Empty, DataMgr.boxStyle);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Falls back to the localized Confirm title and stores it, so the lookup happens once per
    /// popup.
    /// </summary>
    void drawTitle()
    {
        if(string.IsNullOrEmpty(mTitleText)) mTitleText = DataMgr.localString("Confirm");
        GUI.Label(mTitleTextRect, titleText, mTitleTextStyle);
    }

    void drawContent()
    {
        GUI.Label(mContentRect, mContentText, mContentTextStyle);
    }

    /// <summary>
    /// A handler that calls hide or adds buttons changes mButtons during this foreach, which makes
    /// the ArrayList enumerator throw InvalidOperationException. Catching it ends button drawing
    /// for that frame instead of letting the exception leave draw.
    /// </summary>
    void drawButtons()
    {
        try
        {
            foreach (Button b in mButtons)
                b.draw();
        }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Turns the spinner 30 degrees on every tenth frame, so a full turn takes 120 frames, and
    /// picks a new random loading text every 150 frames. DataMgr.labelStyle is shared, so each
    /// change to it is undone with resetLabelStyle after the label is drawn.
    /// </summary>
    void drawLoading()
    {
        if (Time.frameCount % 10 == 0)
            mLoadingAngle += 30f;

        if(Time.frameCount % 150 == 0)
            mLoadingText = DataMgr.localString("LoadingText" + UnityEngine.Random.Range(0, DataMgr.loadingTextNum));

        Utility.drawRotatedTexture(mLoadingRect, DataMgr.loadingTex, mLoadingRect.center, mLoadingAngle);
        if (!string.IsNullOrEmpty(mLoadingText))
        {
            DataMgr.labelStyle.font = DataMgr.sysFont;
            DataMgr.labelStyle.fontSize = Rector.fontSize(25);
            DataMgr.labelStyle.wordWrap = true;
            Utility.outlineLabel(mLoadTextRect, mLoadingText, DataMgr.labelStyle);
            DataMgr.resetLabelStyle();
        }
        if (!string.IsNullOrEmpty(mHintTipText))
        {
            DataMgr.labelStyle.font = DataMgr.sysFont;
            DataMgr.labelStyle.fontSize = Rector.fontSize(14);
            DataMgr.labelStyle.wordWrap = false;
            DataMgr.labelStyle.alignment = TextAnchor.MiddleRight;
            DataMgr.labelStyle.normal.textColor = Color.yellow;
            Utility.outlineLabel(mHintTextRect, mHintTipText, DataMgr.labelStyle);
            DataMgr.resetLabelStyle();
        }
    }

    /// <summary>
    /// Same spinner and text timing as drawLoading, but with no hint text and no word wrap set.
    /// </summary>
    void drawLoadFrame()
    {
        if (Time.frameCount % 10 == 0)
            mLoadingAngle += 30f;

        if(Time.frameCount % 150 == 0)
            mLoadingText = DataMgr.localString("LoadingText" + UnityEngine.Random.Range(0, DataMgr.loadingTextNum));

        Utility.drawRotatedTexture(mLoadingRect, DataMgr.loadingTex, mLoadingRect.center, mLoadingAngle);
        if (mLoadingText.Length > 0)
        {
            DataMgr.labelStyle.font = DataMgr.sysFont;
            DataMgr.labelStyle.fontSize = Rector.fontSize(25);
            Utility.outlineLabel(mLoadTextRect, mLoadingText, DataMgr.labelStyle);
            DataMgr.resetLabelStyle();
        }
    }

    /// <summary>
    /// Draws and edits the create-room slots: a map image that cycles maps, password and room name
    /// fields, and mode, sub-mode, player and time choices. Each click moves an index forward,
    /// wraps it to 0 past the end of its array and writes it back at once, so the ok handler sees
    /// the latest values.
    /// </summary>
    void drawCreateRoom()
    {
        if (mUserDatas.Count <= 0) return;
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);

        Rect rect;

        // These casts need slot 0 to hold an int, as showCreateRoom stores it.
        int mapIndex = (int)mUserDatas[0];
        MapDesc md = DataMgr.map(mapIndex);
        Rect maprect = Rector.scaleRect(0f, 0f, 128f, 128f, mContentRect, GUIAlign.LeftTop);
        // The map image is the button's background, so clicking the picture advances the map; with
        // mapCount 4, index 3 wraps to 0.
        DataMgr.labelStyle.normal.background = md.image128;
        if(GUI.Button(maprect, string.Empty, DataMgr.labelStyle))
        {
            mapIndex++;
            mUserDatas[0] = (mapIndex >= DataMgr.mapCount ? 0 : mapIndex);
        }
        
        DataMgr.labelStyle.font = DataMgr.sysFont;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.normal.background = null;

        rect = Rector.scaleRect(0f, 0f, 128f, 40f, maprect, GUIAlign.Bottom);        
        Utility.outlineLabel(rect, md.nameLoacted, DataMgr.labelStyle);

        rect = Rector.scaleRect(0f, -5f, 128f, 40f, maprect, GUIAlign.LeftBottom, GUIAlign.Right);        
        GUI.Label(rect, DataMgr.localString("Password"), DataMgr.labelStyle);

        string pass = (string)mUserDatas[1];
        rect = Rector.scaleRect(0f, 0f, 200f, 40f, rect, GUIAlign.LeftTop, GUIAlign.RightTop);        
        // TextField caps typing at 12 characters, and the Regex then strips everything but ASCII
        // letters, digits and spaces before the value is stored.
        pass = GUI.TextField(rect, pass, 12);
        pass = Regex.Replace(pass, @"[^a-zA-Z0-9 ]", string.Empty);
        mUserDatas[1] = pass;

        rect = Rector.scaleRect(0f, 5f, 128f, 40f, maprect, GUIAlign.LeftTop, GUIAlign.Right);
        GUI.Label(rect, DataMgr.localString("RoomName"), DataMgr.labelStyle);

        string roomName = (string)mUserDatas[6];
        rect = Rector.scaleRect(0f, 0f, 200f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        roomName = GUI.TextField(rect, roomName, 20);
        roomName = Regex.Replace(roomName, @"[^a-zA-Z0-9 ]", string.Empty);
        mUserDatas[6] = roomName;

        int modeIndex = (int)mUserDatas[4];//mode
        int subMode = (int)mUserDatas[7];//sub-mode
        bool clanmatch = (bool)mUserDatas[5];
        Rect rect1 = Rector.scaleRect(0f, 0f, 128f, 40f, maprect, GUIAlign.LeftTop, GUIAlign.LeftBottom);
        GUI.Label(rect1, DataMgr.localString("Mode"), DataMgr.labelStyle);
        rect = Rector.scaleRect(0f, 0f, 128f, 40f, rect1, GUIAlign.Left, GUIAlign.Right);

        // A clan match locks the mode to index 3 and shows it as a label instead of a button.
        if (!clanmatch)
        {
            if (GUI.Button(rect, DataMgr.localString("mapmode_" + DataMgr.roomValidModes[modeIndex]), DataMgr.smallbtnStyle))
            {
                modeIndex++;
                modeIndex = modeIndex < DataMgr.roomValidModes.Length ? modeIndex : 0;
                mUserDatas[4] = modeIndex;
            }
        }
        else
        {
            // clan match is clan mode                
            modeIndex = 3;
            GUI.Label(rect, DataMgr.localString("mapmode_" + DataMgr.roomValidModes[modeIndex]), DataMgr.labelStyle);
            mUserDatas[4] = modeIndex;
        }

        //sub-mode
        rect = Rector.scaleRect(0f, 0f, 128f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        GUI.Label(rect, DataMgr.localString("SubMode"), DataMgr.labelStyle);
        rect = Rector.scaleRect(0f, 0f, 128f, 40f, rect, GUIAlign.Left, GUIAlign.Right);

        // Mode index 2 forces sub-mode 0 and shows it read-only; other modes let the sub-mode
        // cycle through roomValidSubModes.
        if(modeIndex == 2)//bomb only
        {
            subMode = 0;//normal
            GUI.Label(rect, DataMgr.localString("mapsubmode_" + DataMgr.roomValidSubModes[subMode]), DataMgr.labelStyle);
            mUserDatas[7] = subMode;
        }
        else
        {
            if (GUI.Button(rect, DataMgr.localString("mapsubmode_" + DataMgr.roomValidSubModes[subMode]), DataMgr.smallbtnStyle))
            {
                subMode++;
                subMode = subMode < DataMgr.roomValidSubModes.Length ? subMode : 0;
                mUserDatas[7] = subMode;
            }
        }

        // Mode 3 fixes the player index at 2 and the time index at 3 every frame, whatever the
        // slots held; the bare braces below are plain blocks that always run.
        if(modeIndex == 3)//clan match
        {
            int playerCountIndex = (int)mUserDatas[2];//max ply
            rect = Rector.scaleRect(0f, 10f, 128f, 40f, rect1, GUIAlign.LeftTop, GUIAlign.LeftBottom);
            GUI.Label(rect, DataMgr.localString("MaxPlayer:"), DataMgr.labelStyle);
            rect = Rector.scaleRect(0f, 0f, 80f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            {
                playerCountIndex = 2;
                mUserDatas[2]=playerCountIndex;
            }
            GUI.Label(rect, DataMgr.roomValidPlys[playerCountIndex].ToString(), DataMgr.labelStyle);

            int timeIndex = (int)mUserDatas[3];//max time
            rect = Rector.scaleRect(20f, 0f, 128f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            GUI.Label(rect, DataMgr.localString("MaxTime(M):"), DataMgr.labelStyle);
            rect = Rector.scaleRect(0f, 0f, 80f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            {
                timeIndex = 3;
                mUserDatas[3]=timeIndex;
            }
            GUI.Label(rect, DataMgr.roomValidTimes[timeIndex].ToString(), DataMgr.labelStyle);
        }
        else//other normal room
        {
            // Other modes let both indices cycle; with three entries in roomValidPlys, index 2
            // goes back to 0 on the next click.
            int playerCountIndex = (int)mUserDatas[2];//max ply
            rect = Rector.scaleRect(0f, 10f, 128f, 40f, rect1, GUIAlign.LeftTop, GUIAlign.LeftBottom);
            GUI.Label(rect, DataMgr.localString("MaxPlayer:"), DataMgr.labelStyle);
            rect = Rector.scaleRect(0f, 0f, 80f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            if (GUI.Button(rect, DataMgr.roomValidPlys[playerCountIndex].ToString(), DataMgr.smallbtnStyle))
            {
                playerCountIndex++;
                playerCountIndex = playerCountIndex < DataMgr.roomValidPlys.Length ? playerCountIndex : 0;
                mUserDatas[2]=playerCountIndex;
            }
            
            int timeIndex = (int)mUserDatas[3];//max time
            rect = Rector.scaleRect(20f, 0f, 128f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            GUI.Label(rect, DataMgr.localString("MaxTime(M):"), DataMgr.labelStyle);
            rect = Rector.scaleRect(0f, 0f, 80f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            if(GUI.Button(rect, DataMgr.roomValidTimes[timeIndex].ToString(), DataMgr.smallbtnStyle))
            {
                timeIndex++;
                timeIndex = timeIndex < DataMgr.roomValidTimes.Length ? timeIndex : 0;
                mUserDatas[3] = timeIndex;
            }
        }
        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Edits slot 1, capped at 6 characters and filtered to ASCII letters and digits; slot 0, the
    /// room id, is only kept for the handler.
    /// </summary>
    void drawInputPass()
    {
        // The check keeps the casts below from indexing an empty slot list.
        if (mUserDatas.Count <= 0) return;
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);

        DataMgr.labelStyle.font = DataMgr.sysFont;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.normal.background = null;

        Rect rect = Rector.scaleRect(0f, 0f, 128f, 40f, mContentRect, GUIAlign.Left);
        GUI.Label(rect, DataMgr.localString("Password"), DataMgr.labelStyle);
        string pass = (string)mUserDatas[1];
        rect = Rector.scaleRect(0f, 0f, 256f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        pass = GUI.TextField(rect, pass, 6);
        pass = Regex.Replace(pass, @"[^a-zA-Z0-9]", string.Empty);
        mUserDatas[1] = pass;

        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Edits slot 0 up to 32 characters, with no character filter.
    /// </summary>
    void drawInputMail()
    {
        if (mUserDatas.Count <= 0) return;
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);

        DataMgr.labelStyle.font = DataMgr.sysFont;        
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.normal.background = null;

        Rect rect = Rector.scaleRect(0f, 0f, 128f, 40f, mContentRect, GUIAlign.Left);
        GUI.Label(rect, DataMgr.localString("Email"), DataMgr.labelStyle);
        string mail = (string)mUserDatas[0];
        rect = Rector.scaleRect(0f, 0f, 256f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        mail = GUI.TextField(rect, mail, 32);
        mUserDatas[0] = mail;

        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// The length cap comes from slot 1, and the letters-and-digits filter applies only when slot 2
    /// is true.
    /// </summary>
    void drawInputName()
    {
        if (mUserDatas.Count <= 0) return;
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);

        DataMgr.labelStyle.font = DataMgr.sysFont;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.normal.background = null;

        Rect rect = Rector.scaleRect(0f, 0f, 128f, 40f, mContentRect, GUIAlign.Left);
        GUI.Label(rect, DataMgr.localString("Nickname"), DataMgr.labelStyle);
        string name = (string)mUserDatas[0];
        int len = (int)mUserDatas[1];
        bool onlyLettersAndNumbers = (bool)mUserDatas[2];
        rect = Rector.scaleRect(0f, 0f, 256f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        name = GUI.TextField(rect, name, len);
        name = onlyLettersAndNumbers ? Regex.Replace(name, @"[^a-zA-Z0-9]", string.Empty) : name;
        mUserDatas[0] = name;

        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Same editing as drawInputName, under a clan name label.
    /// </summary>
    void drawJoinClan()
    {
        if (mUserDatas.Count <= 0) return;
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);

        DataMgr.labelStyle.font = DataMgr.sysFont;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.normal.background = null;

        Rect rect = Rector.scaleRect(0f, 0f, 128f, 40f, mContentRect, GUIAlign.Left);
        GUI.Label(rect, DataMgr.localString("clanname"), DataMgr.labelStyle);
        string name = (string)mUserDatas[0];
        int len = (int)mUserDatas[1];
        bool onlyLettersAndNumbers = (bool)mUserDatas[2];
        rect = Rector.scaleRect(0f, 0f, 256f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        name = GUI.TextField(rect, name, len);
        name = onlyLettersAndNumbers ? Regex.Replace(name, @"[^a-zA-Z0-9]", string.Empty) : name;
        mUserDatas[0] = name;

        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Edits the ID in slot 1, capped at 11 characters and reduced to digits, on the upper row, and
    /// the nickname in slot 0, capped at 10 and optionally filtered, on the row below.
    /// </summary>
    void drawInputNameID()
    {
        if (mUserDatas.Count <= 0) return;
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);

        DataMgr.labelStyle.font = DataMgr.sysFont;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.normal.background = null;

        Rect rect = Rector.scaleRect(0f, -40f, 128f, 40f, mContentRect, GUIAlign.Left);
        GUI.Label(rect, DataMgr.localString("ID"), DataMgr.labelStyle);
        string name = (string)mUserDatas[0];
        string id = (string)mUserDatas[1];
        bool onlyLettersAndNumbers = (bool)mUserDatas[2];
        rect = Rector.scaleRect(0f, 0f, 256f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        id = GUI.TextField(rect, id, 11);
        id = Regex.Replace(id, @"[^0-9]", string.Empty);
        rect = Rector.scaleRect(0f, 10f, 256f, 40f, rect, GUIAlign.Top, GUIAlign.Bottom);
        name = GUI.TextField(rect, name, 10);
        name = onlyLettersAndNumbers ? Regex.Replace(name, @"[^a-zA-Z0-9]", string.Empty) : name;
        rect = Rector.scaleRect(0f, 0f, 128f, 40f, rect, GUIAlign.Right, GUIAlign.Left);
        GUI.Label(rect, DataMgr.localString("Nickname"), DataMgr.labelStyle);
        mUserDatas[0] = name;
        mUserDatas[1] = id;

        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Edits the current password in slot 0 and the new one in slot 1, each capped at 16
    /// characters.
    /// </summary>
    void drawChangePass()
    {
        if (mUserDatas.Count <= 0) return;
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);

        DataMgr.labelStyle.font = DataMgr.sysFont;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.normal.background = null;

        Rect rect = Rector.scaleRect(0f, 20f, 128f, 40f, mContentRect, GUIAlign.LeftTop);
        GUI.Label(rect, DataMgr.localString("Password"), DataMgr.labelStyle);
        string pass = (string)mUserDatas[0];
        rect = Rector.scaleRect(0f, 0f, 256f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        pass = GUI.TextField(rect, pass, 16);
        // Characters matching DataMgr.regularPass are removed, so that pattern lists what is not
        // allowed.
        pass = Regex.Replace(pass, DataMgr.regularPass, string.Empty);
        mUserDatas[0] = pass;
        string newPass = (string)mUserDatas[1];
        rect = Rector.scaleRect(0f, 20f, 256f, 40f, rect, GUIAlign.Top, GUIAlign.Bottom);
        newPass = GUI.TextField(rect, newPass, 16);
        newPass = Regex.Replace(newPass, DataMgr.regularPass, string.Empty);
        mUserDatas[1] = newPass;
        rect = Rector.scaleRect(0f, 0f, 128f, 40f, rect, GUIAlign.Right, GUIAlign.Left);
        GUI.Label(rect, DataMgr.localString("newpass"), DataMgr.labelStyle);

        DataMgr.resetLabelStyle();
    }
    
    /// <summary>
    /// Lays out a reward row (money icon, +money, EXP, +exp) across the full popup width. Below it
    /// goes a stats line with kills, headshots and deaths, taken from DataMgr.mainPlayer rather
    /// than from data. A LEVEL UP label follows the exp value when data.levelup is set.
    /// </summary>
    void drawGameOver()
    {
        GameOverData data = (GameOverData)mUserDatas[0];
        DataMgr.labelStyle.alignment = TextAnchor.UpperLeft;
        DataMgr.labelStyle.fontSize = Rector.fontSize(32);
        DataMgr.labelStyle.normal.textColor = Color.white;
        Rect rect = mContentRect;
        rect.x = mRect.x;
        rect.width = mRect.width;
        rect.center = mContentRect.center;
        rect = Rector.scaleRect(20f, 20f, 32f, 32f, rect, GUIAlign.LeftTop);
        GUI.DrawTexture(rect, DataMgr.moneyIcon);
        // rect1 is computed from the icon rect before rect is reused, so the stats line sits under
        // the icon at the left.
        Rect rect1 = Rector.rect(0f, 20f * Rector.yscale, mRect.width, 32f * Rector.yscale, rect, GUIAlign.LeftTop, GUIAlign.LeftBottom);
        rect = Rector.scaleRect(10f, 0f, 128f, 32f, rect, GUIAlign.Left, GUIAlign.Right);
        GUI.Label(rect, "+" + data.money, DataMgr.labelStyle);
        rect = Rector.scaleRect(20f, 0f, 70f, 32f, rect, GUIAlign.Left, GUIAlign.Right);
        Utility.shadowLabel(rect, "EXP", DataMgr.labelStyle, Color.yellow);
        rect = Rector.scaleRect(10f, 0f, 70f, 32f, rect, GUIAlign.Left, GUIAlign.Right);
        GUI.Label(rect, "+" + data.exp, DataMgr.labelStyle);
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        Utility.shadowLabel(rect1, string.Format("Kills : {0} HeadShot : {1} Death : {2}", DataMgr.mainPlayer.kills, DataMgr.mainPlayer.headshot, DataMgr.mainPlayer.death), DataMgr.labelStyle, Color.black);
        if (data.levelup)
        {
            DataMgr.labelStyle.normal.textColor = Color.green;
            rect = Rector.scaleRect(10f, 0f, 128f, 32f, rect, GUIAlign.Left, GUIAlign.Right);
            Utility.shadowLabel(rect, "LEVEL UP!", DataMgr.labelStyle, Color.black);
        }
        DataMgr.resetLabelStyle();
    }
	
    /// <summary>
    /// Draws six digit boxes and two rows of keys under them in the same six columns. Each rect is
    /// placed at a fixed offset from a neighbor, starting from lRect1, and the whole set moves down
    /// a row at a time.
    /// </summary>
    void drawPinCode()
    {
        DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
        DataMgr.labelStyle.fontSize = Rector.fontSize(40);
        DataMgr.labelStyle.normal.textColor = Color.white;	
        DataMgr.labelStyle.normal.background = DataMgr.smallbtnStyle.hover.background;
        int width = 44;
        int height = 44;
		UnityEngine.Rect lRect1 = Rector.scaleRect(-5f, 20f, width, height, mContentRect, GUIAlign.RightTop, GUIAlign.Top);		
		UnityEngine.Rect lRect2 = Rector.scaleRect(-10f, 0f, width, height, lRect1, GUIAlign.Right, GUIAlign.Left);
		UnityEngine.Rect lRect3 = Rector.scaleRect(-10f, 0f, width, height, lRect2, GUIAlign.Right, GUIAlign.Left);		
		UnityEngine.Rect rRect1 = Rector.scaleRect(5f, 0f, width, height, lRect1, GUIAlign.Left, GUIAlign.Right);
		UnityEngine.Rect rRect2 = Rector.scaleRect(10f, 0f, width, height, rRect1, GUIAlign.Left, GUIAlign.Right);
		UnityEngine.Rect rRect3 = Rector.scaleRect(10f, 0f, width, height, rRect2, GUIAlign.Left, GUIAlign.Right);		
        // The boxes show slots 0 to 5 in the rect order lRect3, lRect2, lRect1, rRect1, rRect2,
        // rRect3, which is also the order of keys 0 to 5 in the first row.
        GUI.Label(lRect3, mUserDatas[0] as string, DataMgr.labelStyle);
        GUI.Label(lRect2, mUserDatas[1] as string, DataMgr.labelStyle);
        GUI.Label(lRect1, mUserDatas[2] as string, DataMgr.labelStyle);
        GUI.Label(rRect1, mUserDatas[3] as string, DataMgr.labelStyle);
        GUI.Label(rRect2, mUserDatas[4] as string, DataMgr.labelStyle);
        GUI.Label(rRect3, mUserDatas[5] as string, DataMgr.labelStyle);
        // The show methods store a boxed int here, and this cast needs it to stay an int.
        int digitCount = (int)mUserDatas[6];
        lRect3 = Rector.scaleRect(0f, 20f, width, height, lRect3, GUIAlign.Top, GUIAlign.Bottom);
        lRect2 = Rector.scaleRect(0f, 20f, width, height, lRect2, GUIAlign.Top, GUIAlign.Bottom);
        lRect1 = Rector.scaleRect(0f, 20f, width, height, lRect1, GUIAlign.Top, GUIAlign.Bottom);
        rRect1 = Rector.scaleRect(0f, 20f, width, height, rRect1, GUIAlign.Top, GUIAlign.Bottom);
        rRect2 = Rector.scaleRect(0f, 20f, width, height, rRect2, GUIAlign.Top, GUIAlign.Bottom);
        rRect3 = Rector.scaleRect(0f, 20f, width, height, rRect3, GUIAlign.Top, GUIAlign.Bottom);		
        // Slots 0 to 5 hold the six entered digits and slot 6 holds the next free slot, so
        // digitCount is both the count and the index to write. For example, with "1","2" entered
        // digitCount is 2, and pressing "3" writes slot 2 and stores 3. The digitCount < 6 test
        // stops a seventh press from overwriting the counter in slot 6.
        if (GUI.Button(lRect3, "0", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "0"; mUserDatas[6] = digitCount; }
        if (GUI.Button(lRect2, "1", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "1"; mUserDatas[6] = digitCount; }
        if (GUI.Button(lRect1, "2", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "2"; mUserDatas[6] = digitCount; }
        if (GUI.Button(rRect1, "3", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "3"; mUserDatas[6] = digitCount; }
        if (GUI.Button(rRect2, "4", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "4"; mUserDatas[6] = digitCount; }
        if (GUI.Button(rRect3, "5", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "5"; mUserDatas[6] = digitCount; }
        // The second row reuses the columns: 6 to 9 on the first four, clear on rRect2 and
        // backspace on rRect3.
        lRect3 = Rector.scaleRect(0f, 20f, width, height, lRect3, GUIAlign.Top, GUIAlign.Bottom);
        lRect2 = Rector.scaleRect(0f, 20f, width, height, lRect2, GUIAlign.Top, GUIAlign.Bottom);
        lRect1 = Rector.scaleRect(0f, 20f, width, height, lRect1, GUIAlign.Top, GUIAlign.Bottom);
        rRect1 = Rector.scaleRect(0f, 20f, width, height, rRect1, GUIAlign.Top, GUIAlign.Bottom);
        rRect2 = Rector.scaleRect(0f, 20f, width, height, rRect2, GUIAlign.Top, GUIAlign.Bottom);
        rRect3 = Rector.scaleRect(0f, 20f, width, height, rRect3, GUIAlign.Top, GUIAlign.Bottom);		
        if (GUI.Button(lRect3, "6", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "6"; mUserDatas[6] = digitCount; }
        if (GUI.Button(lRect2, "7", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "7"; mUserDatas[6] = digitCount; }
        if (GUI.Button(lRect1, "8", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "8"; mUserDatas[6] = digitCount; }
        if (GUI.Button(rRect1, "9", DataMgr.smallbtnStyle) && digitCount < 6) { mUserDatas[digitCount++] = "9"; mUserDatas[6] = digitCount; }
        // The backspace first moves digitCount back one and then blanks that slot, so it clears the
        // last digit entered. It does nothing when no digit has been entered.
        if (GUI.Button(rRect3, "←", DataMgr.smallbtnStyle) && digitCount > 0) { mUserDatas[digitCount -= 1] = string.Empty; mUserDatas[6] = digitCount; }
        // Clears all six digits and resets the count in one press, with no lower bound to check.
        if (GUI.Button(rRect2, "×", DataMgr.smallbtnStyle)) { mUserDatas[0] = string.Empty; mUserDatas[1] = string.Empty; mUserDatas[2] = string.Empty; mUserDatas[3] = string.Empty; mUserDatas[4] = string.Empty; mUserDatas[5] = string.Empty; mUserDatas[6] = digitCount = 0; }

        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Edits the sale count and the two asking totals. The count is limited to 1..max, each total
    /// has a floor of unit price times count, and × can zero one currency. The fee for each nonzero
    /// total is shown next to it.
    /// </summary>
    void drawTradeItem()
    {
		PropData p = mUserDatas[0] as PropData;
		Saleable s = mUserDatas[1] as Saleable;
        int mcost = (int)mUserDatas[4];
        int scost = (int)mUserDatas[5];
        float mfactor = (float)mUserDatas[6];
        float sfactor = (float)mUserDatas[7];
        Rect rect = Rector.scaleRect(40f, 0f, 64f, 64f, mContentRect, GUIAlign.RightTop);
		GUI.DrawTexture(rect, p.icon2, ScaleMode.ScaleToFit);

        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;

		Rect rect1 = Rector.scaleRect(-40f, 10f, 140f, 40f, mContentRect, GUIAlign.LeftTop);
        GUI.Label(rect1, string.Format("{0}({1}:{2}): ", DataMgr.localString("Number"), DataMgr.localString("Max"), mUserDatas[2]), DataMgr.labelStyle);

		rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect1, GUIAlign.Left, GUIAlign.Right);
		if (GUI.Button(rect, "▽", DataMgr.smallbtnStyle))
		{
			int v = (int)mUserDatas[3] - 1;
			// A decrement never goes below 1, and a changed count resets both totals to unit price
			// times count, discarding any raise or × made before. With mprice 20 and the count
			// going from 5 to 4, slot 4 becomes 80.
			if (v < 1) mUserDatas[3] = 1;
			else if (v > (int)mUserDatas[2]) mUserDatas[3] = mUserDatas[2];
			else mUserDatas[3] = v;
            mUserDatas[4] = s.mprice * (int)mUserDatas[3];
            mUserDatas[5] = s.sprice * (int)mUserDatas[3];
		}

        DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
        rect = Rector.scaleRect(10f, 0f, 64f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        GUI.Label(rect, mUserDatas[3].ToString(), DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
		if (GUI.Button(rect, "△", DataMgr.smallbtnStyle))
		{
			// An increment is capped at the max count in slot 2.
			int v = (int)mUserDatas[3] + 1;
			if (v < 0) mUserDatas[3] = 0;
			else if (v > (int)mUserDatas[2]) mUserDatas[3] = mUserDatas[2];
			else mUserDatas[3] = v;
            mUserDatas[4] = s.mprice * (int)mUserDatas[3];
            mUserDatas[5] = s.sprice * (int)mUserDatas[3];
		}
        int count = (int)mUserDatas[3];
        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
        Rect rect2 = Rector.scaleRect(0f, 10f, 140f, 40f, rect1, GUIAlign.Top, GUIAlign.Bottom);
        GUI.Label(rect2, string.Format("{0}({1}:{2}):", DataMgr.localString("Price"), DataMgr.localString("Min"), s.mprice * count), DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect2, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "▽", DataMgr.smallbtnStyle))
        {
            // The [M] total moves in steps of 10 and never drops below mprice * count, so after ×
            // sets it to 0, pressing ▽ restores that minimum.
            int v = (int)mUserDatas[4] - 10;
            mUserDatas[4] = mcost = v < s.mprice * count ? s.mprice * count : v;
        }

        DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
        rect = Rector.scaleRect(10f, 0f, 64f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        Utility.priceLabel(rect, (int)mUserDatas[4] > 0 ? string.Format("{0}[M]", mUserDatas[4]) : "N/A", DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "△", DataMgr.smallbtnStyle))
        {
            int v = (int)mUserDatas[4] + 10;
            mUserDatas[4] = mcost = v < s.mprice * count ? s.mprice * count : v;
        }

        // × appears only while both totals are above 0, so it can zero one of them but never the
        // second.
        if(scost > 0 && mcost > 0)
        {
            rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            if (GUI.Button(rect, "×", DataMgr.smallbtnStyle)) 
            {
                mUserDatas[4] = mcost = 0;
            }
        }
        
        if (mcost > 0)
        {
            DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
            rect = Rector.scaleRect(10f, 0f, 64f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            // The fee is the total times the factor, truncated toward zero: 150 with a factor of
            // 0.1 gives 15, and 95 gives 9.
            Utility.priceLabel(rect, string.Format("{0}: {1}[M]", DataMgr.localString("Fee"), (int)(mcost * mfactor)), DataMgr.labelStyle);
        }

        Rect sRect = Rector.scaleRect(0f, 5f, 140f, 40f, rect2, GUIAlign.Center, GUIAlign.Bottom);
        DataMgr.labelStyle.fontSize = Rector.fontSize(30);
        DataMgr.labelStyle.normal.textColor = Color.cyan;
        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
        GUI.Label(sRect, DataMgr.localString("OR"), DataMgr.labelStyle);

        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
        Rect rect3 = Rector.scaleRect(0f, 10f, 140f, 40f, rect2, GUIAlign.Top, GUIAlign.Bottom);
        GUI.Label(rect3, string.Format("{0}({1}:{2}):", DataMgr.localString("Price"), DataMgr.localString("Min"), s.sprice * count), DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect3, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "▽", DataMgr.smallbtnStyle))
        {
            // The [G] total moves in steps of 100, with the same floor at sprice * count.
            int v = (int)mUserDatas[5] - 100;
            mUserDatas[5] = scost = v < s.sprice * count ? s.sprice * count : v;
        }

        DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
        rect = Rector.scaleRect(10f, 0f, 64f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        Utility.priceLabel(rect, (int)mUserDatas[5] > 0 ? string.Format("{0}[G]", mUserDatas[5]) : "N/A", DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "△", DataMgr.smallbtnStyle))
        {
            int v = (int)mUserDatas[5] + 100;
            mUserDatas[5] = scost = v < s.sprice * count ? s.sprice * count : v;
        }

        if (scost > 0 && mcost > 0)
        {
            rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            if (GUI.Button(rect, "×", DataMgr.smallbtnStyle))
            {
                mUserDatas[5] = scost = 0;
            }
        }

        if (scost > 0)
        {
            DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
            rect = Rector.scaleRect(10f, 0f, 64f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
            Utility.priceLabel(rect, string.Format("{0}: {1}[G]", DataMgr.localString("Fee"), (int)(scost * sfactor)), DataMgr.labelStyle);
        }
        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Edits the current bets in slots 6 and 7: [M] moves by 1 and silver by 10, each clamped to
    /// its minimum and maximum after the step. With minsb 50 and maxsb 75, presses of △ give 60,
    /// 70, then 75.
    /// </summary>
    void drawBetCoins()
    {
        int minmb = (int)mUserDatas[0];
        int minsb = (int)mUserDatas[1];
        int maxmb = (int)mUserDatas[2];
        int maxsb = (int)mUserDatas[3];
        int mb = (int)mUserDatas[6];
        int sb = (int)mUserDatas[7];

        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;

        Rect rect1 = Rector.scaleRect(-40f, 10f, 140f, 40f, mContentRect, GUIAlign.LeftTop);
        GUI.Label(rect1, string.Format("{0}({1}:{2}): ", DataMgr.localString("MiCoins"), DataMgr.localString("Max"), mUserDatas[2]), DataMgr.labelStyle);

        Rect rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect1, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "▽", DataMgr.smallbtnStyle))
        {
            mb--;
            if (mb < minmb) mb = minmb;
            else if (mb > maxmb) mb = maxmb;
            mUserDatas[6] = mb;
        }

        DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
        rect = Rector.scaleRect(10f, 0f, 64f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        GUI.Label(rect, mUserDatas[6].ToString(), DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "△", DataMgr.smallbtnStyle))
        {
            mb++;
            if (mb < minmb) mb = minmb;
            else if (mb > maxmb) mb = maxmb;
            mUserDatas[6] = mb;
        }

        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
        Rect rect2 = Rector.scaleRect(0f, 10f, 140f, 40f, rect1, GUIAlign.Top, GUIAlign.Bottom);
        GUI.Label(rect2, string.Format("{0}({1}:{2}): ", DataMgr.localString("SilverCoins"), DataMgr.localString("Max"), mUserDatas[3]), DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect2, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "▽", DataMgr.smallbtnStyle))
        {
            sb -= 10;
            if (sb < minsb) sb = minsb;
            else if (sb > maxsb) sb = maxsb;
            mUserDatas[7] = sb;
        }

        DataMgr.labelStyle.alignment = TextAnchor.MiddleCenter;
        rect = Rector.scaleRect(10f, 0f, 64f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        GUI.Label(rect, mUserDatas[7].ToString(), DataMgr.labelStyle);

        rect = Rector.scaleRect(10f, 0f, 40f, 40f, rect, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(rect, "△", DataMgr.smallbtnStyle))
        {
            sb += 10;
            if (sb < minsb) sb = minsb;
            else if (sb > maxsb) sb = maxsb;
            mUserDatas[7] = sb;
        }
        DataMgr.resetLabelStyle();
    }
}
