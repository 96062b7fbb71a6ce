/*
 * Builds the main menu's pages as immediate-mode GUI: `mode` picks the page that onGUI draws each
 * frame, and `mIndexPage` or `mChatIndexPage` picks the list within it. Clicks become string keys
 * raised through onBtnClicked, often with ids, items or popup values, or open a DataMgr.pop dialog
 * whose callback checks the input and then calls DataMgr.gameServer or HttpServer. The constructor
 * gives each GridView its columns, and setLayout must run before onGUI because it computes the
 * list and button rects. update runs every frame, and the `show...` and `refresh...` methods
 * rebuild pages from DataMgr.gameServer.myPlyData when server data arrives. The pages share one
 * item-detail panel, one tab strip and the `selected` and `userData` fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using LitJson;


public partial class SubMenu:UIElement {

    /// <summary>
    /// Page numbers of mode, as onGUI draws them: 0 buttons, 1 room list, 2 bag/VIP, 3 shop,
    /// 4 bank, 5 TOP10, 6 friends, 7 chat, 8 account, 9 clan, 10 room first UI, 11 security,
    /// 12 mail, 13 market. Pages with no constant below are compared by their numbers.
    /// </summary>
    public static class Mode
    {
        public const int ITEMS = 2, BANK = 4, TOP10 = 5, CLAN = 9, ROOM_FIRSTUI_CLAN = 10, SECURITY = 11, MARKET = 13;
    }

    /// <summary>
    /// Tabs of the clan page, as mIndexPage.index: 0 members, 1 requests, 2 flags, 3 history.
    /// </summary>
    public static class Menu
    {
        /// <summary>
        /// Matches the clan page's tab 0, which onGUI draws as mClanMemList.
        /// </summary>
        public const int CLAN_MEM = 0;
    }

    /// <summary>
    /// Raised without a null check, so a handler must be attached before the first click or chat
    /// message. Each call passes one key, such as "RoomList_Join", and some calls add values such
    /// as a member id, an Item with its count and days, or a report text.
    /// </summary>
    public event OnBtnClicked onBtnClicked;

    /// <summary>
    /// Besides outside writes, this class sets it itself: the chat button sets 7, the security
    /// button 11, the mail button 12, showRoomFirstUI sets 10, and Back's default case sets 0.
    /// </summary>
    public int mode = 0;
    /// <summary>
    /// onJoinRoomClicked stores the room id here before it raises "RoomList_Join" or opens the
    /// password popup, so handlers of those keys can read it.
    /// </summary>
    public int selected = 0;
    /// <summary>
    /// onShopPreviewClicked keeps the previewed shop row here, for the item view's buy buttons.
    /// </summary>
    public object userData = null;
    /// <summary>
    /// Updated every frame even while the menu is hidden; input checks such as the name and
    /// password lengths report through it.
    /// </summary>
    public Notification msg = new Notification();
    /// <summary>
    /// Handed with showObject to mItemView.setItem when a shop item is previewed.
    /// </summary>
    public Camera showCamera;
    public Transform showObject;

    /// <summary>
    /// The tab of the current page; it means the clan tab only while mode is Mode.CLAN.
    /// </summary>
    public int menu
    {
        // mIndexPage is one tab strip shared by every tabbed page, so the same index means a
        // different tab on each page.
        get { return mIndexPage.index; }
    }

    /// <summary>
    /// The shop page (3) and the market page (13) both draw mShopList.
    /// </summary>
    GridView mShopList = new GridView();
    GridView mSecuList = new GridView();
    GridView mBankList = new GridView();
    GridView mRoom1List = new GridView();
    GridView mRoom2List = new GridView();
    GridView mPlyTop10List = new GridView();
    GridView mClanTop10List = new GridView();
    GridView mClan1List = new GridView();
    GridView mClan2List = new GridView();
    GridView mItemList = new GridView();
    GridView mVIPList = new GridView();
    GridView mRelationList = new GridView();
    GridView mClanMemList = new GridView();
    GridView mClanReqList = new GridView();
    GridView mClanHisList = new GridView();
    GridView mChater1List = new GridView();
    GridView mChater2List = new GridView();
    GridView mChatMsg1List = new GridView();
    GridView mChatMsg2List = new GridView();

    /// <summary>
    /// Drawn on pages 1, 2, 3, 4, 5, 9 and 13; on pages 1, 2, 5 and 9 its index chooses which list
    /// is drawn.
    /// </summary>
    IndexPage mIndexPage = new IndexPage(1);
    /// <summary>
    /// Its two tabs are set in the constructor: 0 for all players, 1 for the room. drawInputBox
    /// sends to the room channel when the index is 1.
    /// </summary>
    IndexPage mChatIndexPage = new IndexPage(2);
    /// <summary>
    /// One detail panel shared by pages 2, 3, 5, 6, 8, 9 and 13. Each use clears or resets it
    /// before filling it, so nothing from the last item is kept.
    /// </summary>
    ItemView mItemView = new ItemView();

    Dictionary<int, GridView.Row> mRoomDatas = new Dictionary<int, GridView.Row>();
    Dictionary<int, GridView.Row> mItemDatas = new Dictionary<int, GridView.Row>();
    Dictionary<int, GridView.Row> mRelationDatas = new Dictionary<int, GridView.Row>();
    Dictionary<int, GridView.Row> mPlyTopListDatas = new Dictionary<int, GridView.Row>();
    Dictionary<int, GridView.Row> mClanTopListDatas = new Dictionary<int, GridView.Row>();
    Dictionary<int, GridView.Row> mVIPDatas = new Dictionary<int, GridView.Row>();
    Dictionary<int, GridView.Row> mClanMems = new Dictionary<int, GridView.Row>();
    // Contacts of the all-players chat tab, by player id.
    Dictionary<int, GridView.Row> mChaterDatas = new Dictionary<int, GridView.Row>();

    /// <summary>
    /// All of these rects are computed in setLayout, from the screen size and Rector's scales.
    /// </summary>
    Rect mBtn1Rect;
    Rect mBtn2Rect;
    Rect mBtn3Rect;
    Rect mBtn4Rect;
    Rect mBtn5Rect;
    Rect mBtn6Rect;
    Rect mBtnBackRect;
    Rect mBtnChatRect;
    Rect mBtnMailRect;
    Rect mBtnSecuRect;
    Rect mBtnStartRect;
    Rect mChatNumRect;
    Rect mInputBoxRect;
    Rect mSendBtnRect;
    Rect mNewsRect;
    Rect mSubMenuRect;
    Rect mRoomMenuRect;
    Rect mRoomMenuVSRect;
    Rect mRoomMenuMapRect;
    Rect mRoomMenuMapNextRect;
    Rect mRoomMenuMapPrevRect;
    Rect mRoomStartRect;

    // Bottom bar, left to right after the back button.
    Rect mFlagRect;
    Rect mRankRect;
    Rect mNameRect;
    Rect mVIPRect;
    Rect mMoneyIconRect;
    Rect mMoneyRect;
    Rect mMiIconRect;
    Rect mMiRect;
    Rect mPingIconRect;
    Rect mPingNumRect;

    /// <summary>
    /// Backgrounds are loaded in the constructor. If a resource is missing, the `as` cast leaves
    /// the background null.
    /// </summary>
    GUIStyle mBtnChatStyle = new GUIStyle();
    GUIStyle mBtnMailStyle = new GUIStyle();
    GUIStyle mBtnSecuStyle = new GUIStyle();
    GUIStyle mNewsStyle = new GUIStyle();
    GUIStyle mPlyNameStyle = new GUIStyle();
    GUIStyle mMailStyle = new GUIStyle();

    /// <summary>
    /// Set by refreshGameServerData from the player's country.
    /// </summary>
    Texture2D mFlagTex;
    Texture2D mLockTex;
    Texture2D mNumBTex;
    Texture2D mRankTex;

    /// <summary>
    /// Team titles of page 10, written by showRoomFirstUI.
    /// </summary>
    string mClan1TitleStr = string.Empty;
    string mClan2TitleStr = string.Empty;
    /// <summary>
    /// Computed only in showRoomFirstUI, so it changes only when that page is rebuilt.
    /// </summary>
    bool mCanStartGame = false;

    // Colour changes wait for the Apply button; template changes apply at once.
    bool mFlagEditorColAutoApply = false;
    bool mFlagEditorColChanged = false;
    bool mFlagEditorTexChanged = false;
    int mCurFlagShapeIndex = 0;
    int mCurFlagSigilIndex = 0;
    int mCurFlagStyleIndex = 0;
    int mFlagShapeTmpl = 0;
    int mFlagSigilTmpl = 0;
    int mFlagStyleTmpl = 0;
    Color mFlagShapeColor = Color.white;
    Color mFlagSigilColor = Color.red;
    Color mFlagStyleColor = Color.white;

    int mShowMeshID;
    int mShowSkinID;
    int mShowLacquerID;
    int mShowDecalID;

    /// <summary>
    /// Raised by each chat message that arrives while the chat page is closed, and cleared when the
    /// chat button opens it.
    /// </summary>
    int mUnreadMsgNum = 0;
    // null while chatting with everyone.
    ChatTarget mChatTarget = null;
    /// <summary>
    /// Draft of the chat input box. GUI.TextField keeps it at 64 characters at most, and a send
    /// empties it.
    /// </summary>
    string mChatStr = string.Empty;
    /// <summary>
    /// Draft of the report page. It is emptied when the page opens and after a send.
    /// </summary>
    string mMailStr = string.Empty;

    // Flag compositing buffers, shared with the worker thread.
    Color32[] pix;
    Color32[] pixShape;
    Color32[] pixSigil;
    Color32[] pixStyle;
    int sigilOffset;
    int width;
    int height;

    /// <summary>
    /// Creates every list with the columns its rows fill, so setLayout can place them. The lists
    /// are laid out later by setLayout; rects that do not depend on them are set here.
    /// </summary>
    public SubMenu()
    {
        // Shop and market rows: icon, count, lifetime, silver price, mi price, action.
        addColumns(mShopList, "Item", "Count", "Lifetime", "SilverCoins", "MiCoins", string.Empty);
        // Security rows: item, its state, action. The title bar shows the account instead.
        addColumns(mSecuList, "Item", "Value", string.Empty);
        // The security page draws its account line in this title bar instead (drawAccountInfo).
        mSecuList.titleRenderable = false;
        // The lists with a title button get fixed column widths that leave the title bar's right end to
        // the button: a column's title cell over it would take its clicks.
        addFixedColumns(mBankList, 300f, "Item", "Description", "Price");
        // The bank list's title button opens the bank records.
        mBankList.titleRBtnVisible = true;
        mBankList.onTitleRBtnClicked += onShowBankRecords;
        // Five columns of 200 take 1000 units of the title bar, and the rest of the bar stays with
        // the create-room button.
        addFixedColumns(mRoom1List, 200f, "Map", "RoomName", "Mode", "Players", string.Empty);
        mRoom1List.titleRBtnVisible = true;
        mRoom1List.onTitleRBtnClicked += onCreateRoom;
        addFixedColumns(mRoom2List, 200f, "Map", "Mode", "Players", "Clan", string.Empty);
        mRoom2List.titleRBtnVisible = true;
        mRoom2List.onTitleRBtnClicked += onCreateClanRoom;
        // The two untitled columns hold per-row actions.
        addColumns(mPlyTop10List, "Rank", "Name", "Score", "Kills", "K/D", "HR", string.Empty, string.Empty);
        addColumns(mClanTop10List, "Rank", "Clan", "Score", "Win", "Draw", "Lose", "Members", string.Empty);
        // The team titles of the room first UI are drawn over the title bars.
        addColumns(mClan1List, "Name", "Status");
        mClan1List.titleRenderable = false;
        addColumns(mClan2List, "Name", "Status");
        mClan2List.titleRenderable = false;
        addColumns(mItemList, "Item", "Lifetime", string.Empty, string.Empty);
        addColumns(mVIPList, "Item", "VIP", string.Empty, string.Empty);
        addColumns(mRelationList, "Name", "Status", string.Empty, string.Empty);
        addColumns(mClanMemList, "Name", "Status", "Post", string.Empty, string.Empty);
        addColumns(mClanReqList, "Name", "Level", string.Empty, string.Empty);
        addColumns(mClanHisList, "Clan", "Time", "Result", "Score");
        addColumns(mChater1List, "Name");
        addColumns(mChater2List, "Name");
        // The input box and send button are drawn over the message lists' title bars.
        mChatMsg1List.titleRenderable = false;
        mChatMsg1List.titleSortEnabled = false;
        mChatMsg1List.autoWidth = true;
        // A single left-aligned column, so each chat line spans the whole list.
        mChatMsg1List.addColumn(string.Empty, TextAnchor.MiddleLeft);
        mChatMsg2List.titleRenderable = false;
        mChatMsg2List.titleSortEnabled = false;
        mChatMsg2List.autoWidth = true;
        mChatMsg2List.addColumn(string.Empty, TextAnchor.MiddleLeft);

        // drawInputBox reads tab 1 as the room channel, so the two tabs must stay in this order.
        mChatIndexPage.resize(2);
        mChatIndexPage.setPage(0, "allplayers");
        mChatIndexPage.setPage(1, "Room");

        mItemView.onClose = onItemViewClosed;
        // The starting place is the left half, beside the right-half lists set in setLayout;
        // onShopPreviewClicked moves it to the centre.
        mItemView.setLayout(Rector.rect(0f, -15.0f * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Left));

        mBtnChatStyle.normal.background = Resources.Load("ui/btn_chat_n") as Texture2D;
        mBtnSecuStyle.normal.background = Resources.Load("ui/btn_secu_n") as Texture2D;
        mBtnMailStyle.normal.background = Resources.Load("ui/btn_mail_n") as Texture2D;
        mLockTex = Resources.Load("ui/lock") as Texture2D;
        mNumBTex = Resources.Load("ui/num_back") as Texture2D;

        // News text is rich text sized by the server ({0} is the font size).
        mNewsStyle.font = DataMgr.sysFont;
        // Rector.fontSize scales the 20-point base to the screen.
        mNewsStyle.fontSize = Rector.fontSize(20);
        mNewsStyle.alignment = TextAnchor.UpperLeft;
        mNewsStyle.wordWrap = true;
        mNewsStyle.richText = true;
        mNewsStyle.normal.textColor = Color.white;

        mPlyNameStyle.font = DataMgr.sysFont;
        mPlyNameStyle.alignment = TextAnchor.MiddleLeft;
        mPlyNameStyle.normal.textColor = Color.white;

        mMailStyle.font = DataMgr.sysFont;
        mMailStyle.fontSize = Rector.fontSize(20);
        mMailStyle.alignment = TextAnchor.UpperLeft;
        mMailStyle.wordWrap = true;
        mMailStyle.normal.textColor = Color.white;
        mMailStyle.normal.background = DataMgr.tooltipBack;
        // A 5-pixel border keeps the edges of the tooltip background from stretching when the text
        // area grows.
        mMailStyle.border = new RectOffset(5, 5, 5, 5);

        // The bottom bar starts right of the 64-unit back button and chains rightwards; each rect
        // depends on the one before it.
        mFlagRect = Rector.scaleRect(80, -5, 48, 32, GUIAlign.LeftBottom);
        mRankRect = Rector.scaleRect(5, 0, 32, 32, mFlagRect, GUIAlign.Left, GUIAlign.Right);
        mNameRect = Rector.scaleRect(5, 0, 140, 32, mRankRect, GUIAlign.Left, GUIAlign.Right);
        mVIPRect = Rector.scaleRect(5, 0, 32, 32, mNameRect, GUIAlign.Left, GUIAlign.Right);
        mMoneyIconRect = Rector.scaleRect(10, 0, 32, 32, mVIPRect, GUIAlign.Left, GUIAlign.Right);
        mMoneyRect = Rector.scaleRect(5, 0, 80, 32, mMoneyIconRect, GUIAlign.Left, GUIAlign.Right);
        mMiIconRect = Rector.scaleRect(10, 0, 32, 32, mMoneyRect, GUIAlign.Left, GUIAlign.Right);
        mMiRect = Rector.scaleRect(5, 0, 80, 32, mMiIconRect, GUIAlign.Left, GUIAlign.Right);
        mPingIconRect = Rector.scaleRect(10, 0, 32, 32, mMiRect, GUIAlign.Left, GUIAlign.Right);
        mPingNumRect = Rector.scaleRect(5, 0, 48, 32, mPingIconRect, GUIAlign.Left, GUIAlign.Right);

        // This reads DataMgr.gameServer.myPlyData, so the player data must exist before a SubMenu
        // is built.
        refreshGameServerData();
    }

    /// <summary>
    /// Columns of the same fixed width.
    /// </summary>
    static void addFixedColumns(GridView list, float width, params string[] titles)
    {
        foreach (string title in titles)
        {
            // autoWidth is not set here, so these widths stay fixed when the list is resized.
            list.addColumn(title, width);
        }
    }

    /// <summary>
    /// Columns share the list's width evenly.
    /// </summary>
    static void addColumns(GridView list, params string[] titles)
    {
        // Set before the columns are added, so every column shares the width evenly.
        list.autoWidth = true;
        for (int i = 0; i < titles.Length; ++i)
        {
            list.addColumn(titles[i]);
        }
    }

    /// <summary>
    /// Called every frame. The polls only run while the menu is shown; each checks its own page.
    /// </summary>
    public void update()
    {
        // Runs before the visibility check, so notifications keep ticking while the menu is
        // hidden.
        msg.update();

        if (visible == false)
        {
            return;
        }

        updateItemLife();
        updateRelations();
        updateClanMembers();
    }


    public override void setLayout(float x, float y, float w, float h, GUIAlign a)
    {
        // The base rect is set first; the lists below take their rects from the screen, not from
        // it.
        base.setLayout(x, y, w, h, a);

        // Most full-page lists share this rect: 90% of the screen wide, 66% high, centred and
        // raised 15 scaled units.
        Rect r = Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.9f, Screen.height * 0.66f, GUIAlign.Center);

        mShopList.setLayout(r);
        mSecuList.setLayout(r);
        mBankList.setLayout(r);
        mRoom1List.setLayout(r);
        mRoom2List.setLayout(r);

        mPlyTop10List.setLayout(r);
        mClanTop10List.setLayout(r);

        // Two 35% lists at the left and right edges leave the middle 30% for mRoomMenuRect (35 +
        // 30 + 35 = 100).
        mClan1List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.35f, Screen.height * 0.66f, GUIAlign.Left));

        mClan2List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.35f, Screen.height * 0.66f, GUIAlign.Right));

        // The right-half lists leave the left half to mItemView, which the constructor places
        // there.
        mItemList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mVIPList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mRelationList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));

        mClanMemList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mClanReqList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mClanHisList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));

        // Contacts take the left 20% and messages the right 80% of the width.
        mChater1List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.2f, Screen.height * 0.66f, GUIAlign.Left));
        mChater2List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.2f, Screen.height * 0.66f, GUIAlign.Left));
        mChatMsg1List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.8f, Screen.height * 0.66f, GUIAlign.Right)); 
        mChatMsg2List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.8f, Screen.height * 0.66f, GUIAlign.Right));

        mRoomMenuRect = Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.3f, Screen.height * 0.66f, GUIAlign.Center);

        // The VS strip is as tall as a clan list title bar, so it lines up with the team titles;
        // below it sit the 128-unit map and its 48-unit arrows.
        mRoomMenuVSRect = Rector.rect(0, 0, Screen.width * 0.3f, mClan1List.titleHeight, mRoomMenuRect, GUIAlign.Top);
        mRoomMenuMapRect = Rector.scaleRect(0, 0, 128, 128, mRoomMenuVSRect, GUIAlign.Top, GUIAlign.Bottom);
        mRoomMenuMapNextRect = Rector.scaleRect(10, 0, 48, 48, mRoomMenuMapRect, GUIAlign.Left, GUIAlign.Right);
        mRoomMenuMapPrevRect = Rector.scaleRect(-10, 0, 48, 48, mRoomMenuMapRect, GUIAlign.Right, GUIAlign.Left);

        // Start button at the bottom of the room menu column.
        mRoomStartRect = Rector.scaleRect(0, 0, 256, 72, mRoomMenuRect, GUIAlign.Bottom);

        // These rects come from mChatMsg1List's title bar, so they must follow its setLayout. Both
        // message lists share one rect, so the same input box serves both tabs. The box takes 80%
        // of the bar and the send button takes 20%.
        mInputBoxRect = Rector.rect(0, 0, mChatMsg1List.titleRect.width * 0.8f, mChatMsg1List.titleRect.height, mChatMsg1List.titleRect, GUIAlign.Left);
        mSendBtnRect = Rector.rect(0, 0, mChatMsg1List.titleRect.width * 0.2f, mChatMsg1List.titleRect.height, mChatMsg1List.titleRect, GUIAlign.Right); 

        mBtnBackRect = Rector.scaleRect(5, -5, 64, 64, GUIAlign.LeftBottom);
        mBtnBackRect = Rector.smallSquareRect(mBtnBackRect);
        mBtnChatRect = Rector.scaleRect(-5, -5, 64, 64, GUIAlign.RightBottom);
        mBtnChatRect = Rector.smallSquareRect(mBtnChatRect);
        // The unread-count badge sits on the chat button's top-left area.
        mChatNumRect = Rector.scaleRect(10, 10, 32, 32, mBtnChatRect, GUIAlign.Center, GUIAlign.LeftTop);

        // Security and mail buttons chain leftwards from the chat button, 10 scaled units apart.
        mBtnSecuRect = Rector.scaleRect(-10, 0, 64, 64, mBtnChatRect, GUIAlign.Right, GUIAlign.Left);
        mBtnSecuRect = Rector.smallSquareRect(mBtnSecuRect);

        mBtnMailRect = Rector.scaleRect(-10, 0, 64, 64, mBtnSecuRect, GUIAlign.Right, GUIAlign.Left);
        mBtnMailRect = Rector.smallSquareRect(mBtnMailRect);


        // Menu button size: 200 by 60 units, scaled.
        float bw = 200 * Rector.xscale;
        float bh = 60 * Rector.yscale;
        
        // The y offset is scaled by xscale, not yscale.
        mSubMenuRect = Rector.rect(120 * Rector.xscale, 20 * Rector.xscale, Screen.width * 0.2f, Screen.height * 0.6f, GUIAlign.Left);

        mBtnStartRect = Rector.scaleRect(0, 0, 128, 128, GUIAlign.Center);
        mBtnStartRect = Rector.smallSquareRect(mBtnStartRect);


        // The six menu buttons stack down from the top of mSubMenuRect, 5 scaled units apart.
        mBtn1Rect = Rector.rect(0, 5 * Rector.yscale, bw, bh, mSubMenuRect, GUIAlign.Top);
        mBtn2Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn1Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn3Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn2Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn4Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn3Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn5Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn4Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn6Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn5Rect, GUIAlign.Top, GUIAlign.Bottom);

        // This replaces the centred rect above: quick game sits 10 units right of the sixth
        // button, at the same size as the menu buttons.
        mBtnStartRect = Rector.rect(10 * Rector.xscale, 0, mBtn1Rect.width, mBtn1Rect.height, mBtn6Rect, GUIAlign.Left, GUIAlign.Right);

        // The news box starts 10 units right of the button column and runs from the top of button
        // 1 to the bottom of button 5. With 60-unit buttons 5 units apart, that is 4 × 65 + 60 =
        // 320 units scaled by yscale.
        mNewsRect = new Rect(mBtn1Rect.x + mBtn1Rect.width + 10f * Rector.xscale, mBtn1Rect.y, Screen.width * 0.6f, (mBtn5Rect.y + mBtn5Rect.height) - mBtn1Rect.y);

    }


    void drawSubMenu()
    {
        // At most one action fires per frame. If several buttons reported a click, the later check
        // overwrites click and wins.
        string click = string.Empty;

        // The quick-game button uses its own style with a gray outline.
        if (Utility.outlineButton(mBtnStartRect, DataMgr.localString("QuickGame"), DataMgr.btnStartStyle, Color.gray))
        {
            click = "SubMenu_QuickGame";
        }


        if (Utility.outlineButton(mBtn1Rect, DataMgr.localString("RoomList"), DataMgr.btnStyle))
        {
            click = "SubMenu_RoomList";
        }

        if (Utility.outlineButton(mBtn2Rect, DataMgr.localString("TOP10"), DataMgr.btnStyle))
        {
            click = "SubMenu_TOP10";
        }

        if (Utility.outlineButton(mBtn3Rect, DataMgr.localString("Profile"), DataMgr.btnStyle))
        {
            click = "SubMenu_Account";
        }

        if (Utility.outlineButton(mBtn4Rect, DataMgr.localString("Bank"), DataMgr.btnStyle))
        {
            click = "SubMenu_Bank";
        }

        if (Utility.outlineButton(mBtn5Rect, DataMgr.localString("Shop"), DataMgr.btnStyle))
        {
            click = "SubMenu_Shop";
        }

        if (Utility.outlineButton(mBtn6Rect, DataMgr.localString("Market"), DataMgr.btnStyle))
        {
            click = "SubMenu_Market";
        }


        if (string.IsNullOrEmpty(click) == false)
        {
            // Raised at most once per frame, with the last key set above.
            onBtnClicked(click);
        }

        // HttpHandler.news is drawn only while it is non-empty; mNewsStyle renders its rich-text
        // tags.
        if (string.IsNullOrEmpty(HttpHandler.news) == false)
        {
            GUI.Label(mNewsRect, HttpHandler.news, mNewsStyle);
        }
    }


    public void onGUI()
    {
        // While hidden, nothing is drawn, including the bottom bar and the corner buttons.
        if (visible == false)
        {
            return;
        }

        switch (mode)
        {
            case 0:
                drawSubMenu();
                break;
            case 1:
                // Tab 0 is the normal room list and any other tab is the clan room list; each has
                // its own create button.
                mIndexPage.draw();
                if (mIndexPage.index == 0)
                {
                    mRoom1List.onGUI();
                }
                else
                {
                    mRoom2List.onGUI();
                }
                break;
            case Mode.ITEMS:
                mIndexPage.draw();
                
                if (mIndexPage.index ==0)
                {
                    mItemList.onGUI();
                }
                else
                {
                    mVIPList.onGUI();
                }
                // Drawn after the list, so the detail panel lies over it.
                mItemView.onGUI();
                break;
            case 3:
                mIndexPage.draw();
                // The shop page always draws mShopList, whatever its tab.
                mShopList.onGUI();
                mItemView.onGUI();
                break;
            case Mode.BANK:
                // Here the tabs are drawn after the list, so they lie over it.
                mBankList.onGUI();
                mIndexPage.draw();
                break;

            case Mode.TOP10:
                mIndexPage.draw();
                if (mIndexPage.index == 0)
                {
                    mPlyTop10List.onGUI();
                    drawPlyTop10ListTime();
                }
                else
                {
                    mClanTop10List.onGUI();
                    drawClanTop10ListTime();
                }

                mItemView.onGUI();
                break;
            case 6:
                mRelationList.onGUI();
                mItemView.onGUI();
                break;

            case 7:
                // Lists first, then the tab strip, then the input box over the message list's
                // title bar, so the box stays on top.
                if (mChatIndexPage.index == 0)
                {
                    mChater1List.onGUI();
                    mChatMsg1List.onGUI();
                }
                else
                {
                    mChater2List.onGUI();
                    mChatMsg2List.onGUI();
                }
               
                mChatIndexPage.draw();

                drawInputBox();
                break;

            case 8:
                mItemView.onGUI();
                break;

            case Mode.CLAN:
                // On the clan page the detail panel is drawn first, under the tabs and lists. A
                // tab index above 3 draws no list.
                mItemView.onGUI();
                mIndexPage.draw();
                if (mIndexPage.index == 0)
                {
                    mClanMemList.onGUI();
                }
                else if(mIndexPage.index == 1)
                {
                    mClanReqList.onGUI();
                }
                else if(mIndexPage.index == 2)
                {
                    showClanFlags();

                }
                else if (mIndexPage.index == 3)
                {
                    mClanHisList.onGUI();
                }
                break;


            case Mode.ROOM_FIRSTUI_CLAN:

                // Both team lists are drawn before the room menu, which fills the middle space
                // between them.
                mClan1List.onGUI();
                mClan2List.onGUI();

                drawRoomFirstUI();

                break;


            case Mode.SECURITY:
                mSecuList.onGUI();

                // Drawn after the list, because the list hides its own title bar and this label
                // fills it.
                drawAccountInfo();
                break;


            case 12:
                drawMailBox();
                break;
            case Mode.MARKET:
                mShopList.onGUI();
                mItemView.onGUI();
                mIndexPage.draw();
                break;
                
        }

        // The bottom bar and the four corner buttons come after the page content on every page, so
        // they stay on top.
        drawBottombar();

        // GUI.Button returns true only in the frame of the click.
        if (GUI.Button(mBtnBackRect, string.Empty, DataMgr.btnBackStyle))
        {
            onBackBtnClicked();
        }

        if (GUI.Button(mBtnChatRect, string.Empty, mBtnChatStyle))
        {
            onChatBtnClicked();
        }

        if (GUI.Button(mBtnSecuRect, string.Empty, mBtnSecuStyle))
        {
            onAcctBtnClicked();
        }

        if (GUI.Button(mBtnMailRect, string.Empty, mBtnMailStyle))
        {
            onMailBtnClicked();
        }

    
        drawNumbers();
    }


    void addClanMember(ItemView view)
    {
        // Only the clan leader may add members; for anyone else the click does nothing.
        if (DataMgr.gameServer.myPlyData.clan.leader != DataMgr.gameServer.myPlyData.id)
        {
            return;
        }

        DataMgr.pop.showInputNameID(onAddClanMember, false);
    }

    private void onAddClanMember(PopFrame.Button btn)
    {
        onBtnClicked("Account_AddClanMember");
    }

    void exitClan(ItemView view)
    {
        // A clan id of 0 means the player has no clan, so there is nothing to leave.
        if (DataMgr.gameServer.myPlyData.clan.id == 0)
        {
            return;
        }

        DataMgr.pop.showOKNO(onExitClan);
        // Text is set after the show call, as for every popup in this class.
        DataMgr.pop.contentText = DataMgr.localString("sureexitclan?");

    }


    void upgradeClan(ItemView view)
    {
        if(DataMgr.gameServer.myPlyData.clan.id == 0)
        {
            return;
        }

        // The price comes from the server config as a string and is parsed on every click, so a
        // value that is not a number makes int.Parse throw. The first callback and amount of
        // showActionWithMoney are the mi ones, and the last two are for silver (see createClan).
        int money = int.Parse((string)DataMgr.serverConfig["clanUpgradeMi"]);
        DataMgr.pop.showActionWithMoney(onUpgradeClanOK, null, string.Format(DataMgr.localString("cost{0}micoinsclanmemcapacity+5"), money), money, 0);
    }

    void upgradeBag(ItemView view)
    {
        int money = int.Parse((string)DataMgr.serverConfig["bagUpgradeMi"]);
        DataMgr.pop.showActionWithMoney(onUpgradeBagOK, null, string.Format(DataMgr.localString("cost{0}micoinsbagcapacity+5"), money), money, 0);
    }

    void unlockbag(ItemView view)
    {
        // Three bag states: with no key and no lock it offers to set a key; when locked it asks
        // for the key; when unlocked with a key it does nothing.
        if (DataMgr.gameServer.myPlyData.bagLocked == false && 
            DataMgr.gameServer.myPlyData.bagPass == false)
        {
            DataMgr.pop.showNOOK(setPinCode);
            DataMgr.pop.contentText = DataMgr.localString("doyouwantsetyourbagkeynow");
            return;
        }

        if (DataMgr.gameServer.myPlyData.bagLocked == true)
        {
            DataMgr.pop.showUnlockBag(resetPinCode, unlockBagOK);
        }
       
    }

    void unlockBagOK(PopFrame.Button btn)
    {
        // Six one-digit fields are joined. A null field formats as empty, so any blank field makes
        // the string shorter than 6.
        string str = string.Format("{0}{1}{2}{3}{4}{5}", DataMgr.pop.data(0),
                                                      DataMgr.pop.data(1),
                                                      DataMgr.pop.data(2),
                                                      DataMgr.pop.data(3),
                                                      DataMgr.pop.data(4),
                                                      DataMgr.pop.data(5));

        // With a short code the popup stays open and nothing is sent.
        if (str.Length != 6)
        {
            return;
        }
        DataMgr.pop.showLoading();
        HttpServer.requestHttpsGet("bagunlock", str);
    }

    void onExitClan(PopFrame.Button btn)
    {
        DataMgr.pop.showLoading();
        DataMgr.gameServer.quitClan();
        return;
         
    }

    void onUpgradeClanOK(PopFrame.Button btn)
    {
        // The price is read again and checked against the player's mi, so an unaffordable upgrade
        // is refused before any request.
        int money = int.Parse((string)DataMgr.serverConfig["clanUpgradeMi"]);

        if (DataMgr.gameServer.myPlyData.mi < money)
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("GOLD_LEAK");
            return;
        }
        DataMgr.pop.showLoading();
        HttpServer.requestHttpsGet("upgradeclan");
    }


    void onUpgradeBagOK(PopFrame.Button btn)
    {
        int money = int.Parse((string)DataMgr.serverConfig["bagUpgradeMi"]);

        if (DataMgr.gameServer.myPlyData.mi < money)
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("GOLD_LEAK");
            return;
        }

        // No loading popup is shown for this request.
        HttpServer.requestHttpsGet("upgradebag");
    }



    void passClanRequest(GridView.Grid grid)
    { 
        DataMgr.pop.showLoading();
        // The grid's int value is passed to the server as is.
        DataMgr.gameServer.passClanRequest(grid.data.iValue);
    }

    void declineClanRequest(GridView.Grid grid)
    {
        DataMgr.pop.showLoading();
        DataMgr.gameServer.declineClanRequest(grid.data.iValue);
    }

    void viewClanMember(GridView.Grid grid)
    {
        // The viewer's own membership decides which actions are offered below.
        ClanMember viewer = DataMgr.gameServer.myPlyData.clanMember;

        ClanMember info = grid.data.data as ClanMember;

        mItemView.clearList();
        mItemView.clearButtons();
        // The member id is kept here for kick, promotion and demotion, which read it back later.
        mItemView.userData = info.id;
        mItemView.addData("name", info.name);
        mItemView.addData("post", "clanpost" + info.memRank);
        mItemView.addData("region", DataMgr.ctryFlag(info.ctry));
        mItemView.addData("level", info.level.ToString());
        mItemView.addData("status", info.online == true ? "online" : "offline");

        // Raised before the buttons are set, whatever the viewer's rank.
        onBtnClicked("view_player", info.id);

        // Actions appear only when the viewer's memRank is above the member's. A viewer of rank 2
        // gets kick and demotion on a rank-1 member and kick and promotion on a rank-0 member; a
        // rank-1 viewer gets nothing on another rank-1 member.
        if (viewer.memRank <= info.memRank)
        {
            return;
        } 

        mItemView.setButton1("kick", kickClanMember);

        if (info.memRank >= 1)
        {
            mItemView.setButton2("demotion", demotionClanMember);
        }
        else
        {
            mItemView.setButton2("promotion", promotionClanMember);
        }
    }

    void kickClanMember(ItemView view)
    {
        // The member id goes to the popup as its data 0, and onKickClanMember casts it back to
        // int.
        DataMgr.pop.showOKNO(mItemView.userData, onKickClanMember);
        DataMgr.pop.contentText = DataMgr.localString("surekickclanmember?");

    }
     
    void onKickClanMember(PopFrame.Button btn)
    {
        int id = (int)DataMgr.pop.data(0);
        DataMgr.pop.showLoading();
        DataMgr.gameServer.kickClanMember(id);
    }

    void promotionClanMember(ItemView view)
    {
        // Unlike kick, this takes effect at once, with no confirmation.
        int memberID = (int)mItemView.userData;
        DataMgr.pop.showLoading();
        DataMgr.gameServer.promotionClanMember(memberID);
    }


    void demotionClanMember(ItemView view)
    {
        int memberID = (int)mItemView.userData;
        DataMgr.pop.showLoading();
        DataMgr.gameServer.demotionClanMember(memberID);
    }

    void disbandClan(ItemView view)
    {
        if (DataMgr.gameServer.myPlyData.clan.id == 0)
        {
            return;
        }

        // A locked bag must be unlocked before disbanding; the unlock popup replaces the
        // confirmation.
        if (DataMgr.gameServer.myPlyData.bagLocked)
        {
            DataMgr.pop.showUnlockBag(resetPinCode, unlockBagOK);
            return;
        }

        DataMgr.pop.showOKNO(onDisbandClan);
        DataMgr.pop.contentText = DataMgr.localString("suredisbandclan?");
    }

    void onDisbandClan(PopFrame.Button btn)
    {
        onBtnClicked("Account_DisbandClan");
    }


    void joinClan(ItemView view)
    {
        // A player already in a clan can't join another; the click does nothing.
        if (DataMgr.gameServer.myPlyData.clan.id > 0)
        {
            return;
        }

        DataMgr.pop.showJoinClan(onShowClanlist, onJoinClanOK, 8, true);
    }

    void onJoinClanOK(PopFrame.Button btn)
    {
        onBtnClicked("Account_JoinClan", DataMgr.pop.data(0));
    }

    void onShowClanlist(PopFrame.Button btn)
    {
        onBtnClicked("Account_ClanList");
    }

    private void verifyEmailNow(PopFrame.Button btn)
    {
        verifyEmail(null);
    }

    void createClan(ItemView view)
    {
        // Checks run in order: verified e-mail, no clan, level 5 or more. A verified level-4
        // player with no clan is stopped at the level check.
        if (DataMgr.gameServer.myPlyData.verify != 1)
        {
            DataMgr.pop.showNOOK(verifyEmailNow);
            DataMgr.pop.contentText = DataMgr.localString("ACCT_NO_VERIFIED");
            return;
        }

        if (DataMgr.gameServer.myPlyData.clan.id != 0)
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("alreadyinclan"); 
            return;
        }

        if (DataMgr.gameServer.myPlyData.level < 5 )
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("needplayerlevel5");
            return;
        }

        int money = int.Parse((string)DataMgr.serverConfig["newClanMoney"]);
        // The cost is in silver coins, so only the silver callback and amount are passed. After
        // the confirmation comes the name input, then "Account_CreateClan".
        DataMgr.pop.showActionWithMoney(null, onCreateClanOK, string.Format(DataMgr.localString("cost{0}silvercoinsnewclan"), money), 0, money); 
    }

    void onCreateClanOK(PopFrame.Button btn)
    {
        DataMgr.pop.showInputName(onInputClanNameOK, 8, true);
    }

    void onInputClanNameOK(PopFrame.Button btn)
    {
        onBtnClicked("Account_CreateClan");
    }

    void onCreateClanRoom()
    {
        // true asks the popup for the clan-room form; onCreateRoom passes false.
        DataMgr.pop.showCreateRoom(onCreateRoomOK, true);
    }

    void onCreateRoom()
    {
        DataMgr.pop.showCreateRoom(onCreateRoomOK, false);
    }


    void onCreateRoomOK(PopFrame.Button btn)
    {
        // Popup field 4 is an index into DataMgr.roomValidModes.
        int modeIndex = (int)DataMgr.pop.data(4);

        if (DataMgr.roomValidModes[modeIndex] == Room.Mode.clan)
        {
            if (DataMgr.gameServer.myPlyData.clan.id == 0)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("notinaclan");

                return;
            }

            // Clan rooms need a clan of at least 3 members: with 2 members the room is refused.
            // onJoinRoomClicked applies the same checks.
            if (DataMgr.gameServer.myPlyData.clan.members.Length < 3)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("youneed3ormoreteamates"); 

                return;
            }
        }

        onBtnClicked("RoomList_Create");
    }


    void onInputPassOK(PopFrame.Button btn)
    {
        onBtnClicked("RoomList_JoinWithPass");
    }

    void onJoinRoomClicked(GridView.Grid g)
    {
        Room room = g.data.data as Room;

        if (room.mode == Room.Mode.clan)
        {
            if (DataMgr.gameServer.myPlyData.clan.id == 0)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText =  DataMgr.localString("notinaclan");

                return;
            }

            if (DataMgr.gameServer.myPlyData.clan.members.Length < 3)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("youneed3ormoreteamates"); 

                return;
            }
        }

        // Set before either branch, so both join paths can read it.
        selected = room.id;

        // A room with an empty password is joined at once; any other room asks for the password
        // first.
        if (room.pass.Length == 0)
        {
            onBtnClicked("RoomList_Join");
            return;
        }

        DataMgr.pop.showInputPass(selected, onInputPassOK);
    }

    void onShopExpiryClicked(GridView.Grid g)
    {
        GridView.Row row = g.parent;

        Item item = row.grids[0].data.data as Item;

        // The lifetime cell toggles between the item's day count and -1 (after used). A positive
        // value switches the row to -1 with factor prices; -1 switches it back. With day 30, money
        // 100 and sfactor 3, one click shows -1 and 300 silver, and the next shows 30 and 100.
        bool afterUsed = g.data.fValue > 0;

        float d = afterUsed == true?-1:item.day;
        int moneyPrice = afterUsed == true ? item.money * item.sfactor : item.money;
        int miPrice = afterUsed == true ? item.mi * item.gfactor : item.mi;

        // The cell stays clickable only when the item has a factor price and a positive day count;
        // otherwise the click handler is dropped.
        if ((item.gfactor * item.mi > 0 || 
            item.sfactor * item.money > 0) &&
            item.day > 0)
        {
            mShopList.setGrid(row, 2, Utility.timeToString(d), onShopExpiryClicked, new GridView.Data(d));
        }
        else
        {
            mShopList.setGrid(row, 2, Utility.timeToString(d), new GridView.Data(d));
        }

        // The price cells keep their numbers as data as well as text.
        mShopList.setGrid(row, 3, Utility.moneyToString(moneyPrice), new GridView.Data(moneyPrice));
        mShopList.setGrid(row, 4, Utility.moneyToString(miPrice), new GridView.Data(miPrice));
    }

    void onShopMoneyBuyClicked(GridView.Grid g)
    {
        if (DataMgr.gameServer.myPlyData.bagLocked)
        {
            DataMgr.pop.showUnlockBag(resetPinCode, unlockBagOK);
            return;
        }

        // Columns 0, 1 and 2 of the row hold the Item, the count and the lifetime; -1 days means
        // after-used pricing.
        GridView.Grid gTmpl = g.parent.grids[0];
        GridView.Grid gNum = g.parent.grids[1];
        GridView.Grid gDay = g.parent.grids[2];

        Item tmpl = gTmpl.data.data as Item;

        onBtnClicked("Shop_MoneyBuy", tmpl, gNum.data.iValue, gDay.data.fValue);        

    }

    void onShopMiBuyClicked(GridView.Grid g)
    {
        if (DataMgr.gameServer.myPlyData.bagLocked)
        {
            DataMgr.pop.showUnlockBag(resetPinCode, unlockBagOK);
            return;
        }

        GridView.Grid gTmpl = g.parent.grids[0];
        GridView.Grid gNum = g.parent.grids[1];
        GridView.Grid gDay = g.parent.grids[2];

        Item tmpl = gTmpl.data.data as Item;

        onBtnClicked("Shop_MiBuy", tmpl, gNum.data.iValue, gDay.data.fValue);
    }

    void onViewPlayerClicked(GridView.Grid g)
    {
        onBtnClicked("view_player", g.data.iValue);
    }


    void onShopPreviewClicked(GridView.Grid g)
    {
        GridView.Grid gTmpl = g.parent.grids[0];
        GridView.Grid gDay = g.parent.grids[2];

        Item item = gTmpl.data.data as Item;

        float day = gDay.data.fValue;

        // The same rule as onShopExpiryClicked: positive days use the base price and -1 uses price
        // × factor. With money 100 and sfactor 3 at -1 days, the button reads "300[G]".
        float mMoney = day > 0 ? item.money : item.money * item.sfactor;
        float mMi = day > 0 ? item.mi : item.mi * item.gfactor;


        // Kept for the item view's buy buttons, which need the row's count and lifetime.
        userData = g.parent;

        mItemView.reset();

        // The preview moves the detail panel from its left-half place to the centre.
        mItemView.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Center));
        mItemView.setItem(showCamera, showObject);

        // A negative price leaves that buy button out.
        if (mMoney >= 0)
        {
            mItemView.setButton1(mMoney + "[G]", onItemViewMoneyBuy);
        }
        if (mMi >= 0)
        {
            mItemView.setButton2(mMi + "[M]", onItemViewMiBuy);
        }

        showPreviewFrameImpl(item.tmpl, item.num, day);
    }

    /// <summary>
    /// Back leaves the current page: the pages MenuUI knows are left through their events, the
    /// others return to the buttons here. On the buttons page it asks to log out.
    /// </summary>
    public void onBackBtnClicked()
    {
        switch (mode)
        {
            case 0:
                onBtnClicked("SubMenu_Back");
                break;
            case 1:
                onBtnClicked("RoomList_Back");
                break;
            case Mode.ITEMS:
                onBtnClicked("MyItems_Back");
                break;
            case 3:
                onBtnClicked("Shop_Back");
                break;
            case 7:
                onBtnClicked("ChatBar_Back");
                break;
            case 8:
                onBtnClicked("Garage_Back");
                break;
            case Mode.ROOM_FIRSTUI_CLAN:
                onBtnClicked("RoomFirstUI_Back");
                break;
            // Pages 4, 5, 6, 9, 11, 12 and 13 land here and go straight back to the buttons page,
            // with no event.
            default:
                mode = 0;
                break;
        }
    }

    void onChatBtnClicked()
    {
        mode = 7;
        // Opening the chat page counts every message as read.
        mUnreadMsgNum = 0;
        // Moves the chat tab strip against the right-bottom corner of the message list.
        mChatIndexPage.rect = Rector.rect(mChatIndexPage.rect, mChatMsg1List.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
        onBtnClicked("SubMenu_ChatBar");
    }

    void onAcctBtnClicked()
    {
        mode = Mode.SECURITY;
        // The security list is rebuilt each time the page opens, so it shows current data.
        refreshSecurityInfo();
    }

    void onMailBtnClicked()
    {
        mode = 12;
        // Each visit starts a new, empty report.
        mMailStr = string.Empty;
    }

    /// <summary>
    /// Room messages go to the room tab, the others to the all-players tab. Unread messages are
    /// counted on the chat button until the chat page is opened.
    /// </summary>
    public void addChatMsg(int sID, string sName, int tID, string tName, string msg, bool isRoom)
    {
        int myID = DataMgr.gameServer.myPlyData.id;

        if (isRoom)
        {
            // The room tab's contacts are the room's other players.
            mChater2List.clear();
            // The room contact list is rebuilt from the room's players on every room message, so
            // it follows joins and leaves.
            foreach (PlayerBase p in DataMgr.gameServer.myPlyData.room.plys.Values)
            {
                if (p.id != myID)
                {
                    mChater2List.setGrid(mChater2List.addRow(), 0, p.name, onChaterClicked, new GridView.Data(p.id));
                }
            }
        }
        else
        {
            // The contact is the other side of the message: the sender, or the target of a
            // message this player sent. A target id of 0 or less is everyone.
            int chaterID = sID == myID ? tID : sID;
            string chaterName = sID == myID ? tName : sName;
            // mChaterDatas keeps one row per contact, so a repeated contact is not listed twice.
            if (chaterID > 0 && !mChaterDatas.ContainsKey(chaterID))
            {
                GridView.Row chater = mChater1List.addRow();
                mChater1List.setGrid(chater, 0, chaterName, onChaterClicked, new GridView.Data(chaterID));
                mChaterDatas.Add(chaterID, chater);
            }
        }

        GridView list = isRoom ? mChatMsg2List : mChatMsg1List;
        GridView.Row row = list.addRow();
        // A direct message reads "[sender] > [target] : text", and one to everyone reads "[sender]
        // : text".
        string text = tID > 0 ? string.Format("[{0}] > [{1}] : {2}", sName, tName, msg) : string.Format("[{0}] : {1}", sName, msg);
        list.setGrid(row, 0, text, new GridView.Data(sID));
        // Keeps the newest line in view.
        list.scrollBottom();

        // Only messages that arrive while the chat page is closed count as unread.
        if (mode != 7)
        {
            mUnreadMsgNum++;
        }
    }

    void onChaterClicked(GridView.Grid g)
    {
        // A second click on the chosen contact goes back to chatting with everyone.
        if (mChatTarget != null && mChatTarget.id == g.data.iValue)
        {
            mChatTarget = null;
            return;
        }

        mChatTarget = new ChatTarget();
        mChatTarget.id = g.data.iValue;
        // The contact's shown name labels the send button.
        mChatTarget.name = g.text;
    }

    /// <summary>
    /// Page 7: the message box and send button on the message list's title bar. The message goes
    /// to the chosen contact, or to everyone in the tab's channel.
    /// </summary>
    void drawInputBox()
    {
        // These settings change the shared skin's text field and stay set for later text fields.
        GUI.skin.textField.alignment = TextAnchor.MiddleLeft;
        GUI.skin.textField.font = DataMgr.sysFont;
        GUI.skin.textField.fontSize = Rector.fontSize(20);
        mChatStr = GUI.TextField(mInputBoxRect, mChatStr, 64);

        string send = mChatTarget == null ? DataMgr.localString("Send") : string.Format("{0} > {1}", DataMgr.localString("Send"), mChatTarget.name);
        // GUI.Button is checked first, so the button is drawn even when the box is empty; an empty
        // draft only stops the send.
        if (GUI.Button(mSendBtnRect, send, DataMgr.smallbtnStyle) && mChatStr.Length > 0)
        {
            // The list shows the message when the server sends it back.
            DataMgr.gameServer.sendChatMsg(mChatTarget == null ? 0 : mChatTarget.id, mChatStr, mChatIndexPage.index == 1);
            mChatStr = string.Empty;
        }
    }

    /// <summary>
    /// The bottom bar reads name, level, money, mi and ping live; only the country flag is kept.
    /// </summary>
    public void refreshGameServerData()
    {
        // The country flag is looked up once here, not every frame like the rest of the bar.
        mFlagTex = DataMgr.ctryFlag(DataMgr.gameServer.myPlyData.country);

        // The security list is rebuilt only while it is on screen; onAcctBtnClicked rebuilds it
        // when it opens.
        if (mode == Mode.SECURITY)
        {
            refreshSecurityInfo();
        }
    }

    /// <summary>
    /// Rebuilds the security page: nickname, password, e-mail and the bag key, each with its
    /// action.
    /// </summary>
    public void refreshSecurityInfo()
    {
        PlayerNetData data = DataMgr.gameServer.myPlyData;

        // Column 0 of each row holds its number, 0 to 3, as data.
        mSecuList.clear();

        // The nickname itself is shown live in the title bar.
        GridView.Row row = mSecuList.addRow();
        mSecuList.setGrid(row, 0, "Nickname", new GridView.Data(0));
        mSecuList.setGrid(row, 1, string.Empty, new GridView.Data(string.Empty));
        mSecuList.setGrid(row, 2, "change", onChangeNameClicked, new GridView.Data(0));

        row = mSecuList.addRow();
        mSecuList.setGrid(row, 0, "Password", new GridView.Data(1));
        mSecuList.setGrid(row, 1, "******", new GridView.Data(string.Empty));
        mSecuList.setGrid(row, 2, "change", onChangePassClicked, new GridView.Data(1));

        row = mSecuList.addRow();
        mSecuList.setGrid(row, 0, "Email", new GridView.Data(2));
        // An empty or null address shows "N/A" and leaves the row with the "verify" action.
        mSecuList.setGrid(row, 1, string.IsNullOrEmpty(data.mail) ? "N/A" : data.mail, new GridView.Data(data.mail));
        if (data.verify == 1)
        {
            mSecuList.setGrid(row, 2, "verified", new GridView.Data(2));
        }
        else
        {
            mSecuList.setGrid(row, 2, "verify", onVerifyEmailClicked, new GridView.Data(2));
        }

        // A locked bag offers unlock and a bag without a key offers lock; an unlocked bag with a
        // key offers nothing, as on the bag page.
        row = mSecuList.addRow();
        mSecuList.setGrid(row, 0, "2ndPassword", new GridView.Data(3));
        // The state cell's data is 1 when a bag key exists and 0 when none does.
        mSecuList.setGrid(row, 1, data.bagLocked ? "locked" : (data.bagPass ? "unlocked" : "N/A"), new GridView.Data(data.bagPass ? 1 : 0));
        if (data.bagLocked)
        {
            mSecuList.setGrid(row, 2, "unlock", onBagKeyClicked, new GridView.Data(3));
        }
        else if (!data.bagPass)
        {
            mSecuList.setGrid(row, 2, "lock", onBagKeyClicked, new GridView.Data(3));
        }
        else
        {
            mSecuList.setGrid(row, 2, string.Empty, new GridView.Data(3));
        }
    }

    /// <summary>
    /// Page 11: the account line over the security list.
    /// </summary>
    void drawAccountInfo()
    {
        // Labels draw only in the Repaint event, so the other events skip the style changes.
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        PlayerNetData data = DataMgr.gameServer.myPlyData;
        // These changes go to the shared DataMgr.labelStyle, so resetLabelStyle must follow the
        // label.
        DataMgr.labelStyle.fontSize = Rector.fontSize(24);
        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
        DataMgr.labelStyle.normal.textColor = Color.cyan;
        GUI.Label(mSecuList.titleRect, string.Format("ID : {0}    {1}    LV.{2}", data.id, data.name, data.level), DataMgr.labelStyle);
        DataMgr.resetLabelStyle();
    }

    void onChangeNameClicked(GridView.Grid g)
    {
        // The other showInputName call, for clan names, passes 8 here instead of 10.
        DataMgr.pop.showInputName(onChangeNameOK, 10, true);
    }

    void onChangeNameOK(PopFrame.Button btn)
    {
        string name = (string)DataMgr.pop.data(0);
        // At least 3 characters: "ab" is refused and the popup stays open.
        if (name.Length < 3)
        {
            msg.showError("Please Enter More Than 2 Chars");
            return;
        }

        DataMgr.pop.showLoading();
        DataMgr.gameServer.changeName(name);
    }

    void onChangePassClicked(GridView.Grid g)
    {
        DataMgr.pop.showChangePass(onChangePassOK);
    }

    void onChangePassOK(PopFrame.Button btn)
    {
        // Field 0 is the current password, field 1 the new one.
        string oldPass = (string)DataMgr.pop.data(0);
        string newPass = (string)DataMgr.pop.data(1);
        // The new password needs 8 or more characters. The old one is not checked here; it goes to
        // the server.
        if (newPass.Length < 8)
        {
            msg.showError("Password8chars");
            return;
        }

        DataMgr.pop.showLoading();
        DataMgr.gameServer.changePass(oldPass, newPass);
    }

    void onVerifyEmailClicked(GridView.Grid g)
    {
        verifyEmail(null);
    }

    void onBagKeyClicked(GridView.Grid g)
    {
        unlockbag(null);
    }

    /// <summary>
    /// Verification is two steps: the server mails a code to the address (USER_VERIFY_MAIL), and
    /// the code is then sent back over HTTP ("verify"). Without an address it is asked for first.
    /// </summary>
    void verifyEmail(PopFrame.Button btn)
    {
        if (string.IsNullOrEmpty(DataMgr.gameServer.myPlyData.mail))
        {
            DataMgr.pop.showInputMail(string.Empty, onInputMailOK);
            return;
        }

        DataMgr.pop.showVerifyEmail(onResendVerifyMail, onVerifyCodeOK);
    }

    void onResendVerifyMail(PopFrame.Button btn)
    {
        // Resending offers the current address for editing; its OK goes through the same check and
        // request as a new address.
        DataMgr.pop.showInputMail(DataMgr.gameServer.myPlyData.mail, onInputMailOK);
    }

    void onInputMailOK(PopFrame.Button btn)
    {
        string mail = (string)DataMgr.pop.data(0);
        // An invalid address is refused here, before any request.
        if (!Utility.isValidEmail(mail))
        {
            msg.showError("InvalidEmail");
            return;
        }

        DataMgr.pop.showLoading();
        DataMgr.gameServer.verifyMail(mail);
    }

    void onVerifyCodeOK(PopFrame.Button btn)
    {
        string code = pinCode();
        // With fewer than 6 digits, nothing is sent and the popup stays open.
        if (code.Length != 6)
        {
            return;
        }

        DataMgr.pop.showLoading();
        HttpServer.requestHttpsGet("verify", code);
    }

    /// <summary>
    /// The six digits of the PIN popup joined; shorter when not all were entered.
    /// </summary>
    static string pinCode()
    {
        // A null field formats as empty, so a blank digit shortens the result; callers check for
        // length 6.
        return string.Format("{0}{1}{2}{3}{4}{5}", DataMgr.pop.data(0), DataMgr.pop.data(1), DataMgr.pop.data(2),
                                                  DataMgr.pop.data(3), DataMgr.pop.data(4), DataMgr.pop.data(5));
    }

    /// <summary>
    /// Asks for a new six-digit bag key; "bagpass" with the key sets it and locks the bag. The
    /// "bagpass" reply is shown only on the bag and security pages (onBagPassChanged), so no
    /// loading popup waits for it.
    /// </summary>
    void setPinCode(PopFrame.Button btn)
    {
        DataMgr.pop.showUnlockBag(resetPinCode, onSetPinCodeOK);
    }

    void onSetPinCodeOK(PopFrame.Button btn)
    {
        string code = pinCode();
        if (code.Length != 6)
        {
            return;
        }

        // The popup is closed before the request, so none waits for the reply.
        DataMgr.pop.hide();
        HttpServer.requestHttpsGet("bagpass", code);
    }

    /// <summary>
    /// "forget?": "bagpass" without a key asks the server to mail the key to the player.
    /// </summary>
    void resetPinCode(PopFrame.Button btn)
    {
        // Closes the PIN popup before asking for the mail.
        DataMgr.pop.hide();
        HttpServer.requestHttpsGet("bagpass");
    }

    /// <summary>
    /// Page 12: a message to the game's staff, sent as a report with the account's details.
    /// </summary>
    void drawMailBox()
    {
        // Recomputed each frame. The text area is inset 10 units at the top and sides, and its
        // height leaves 94 units: the 64-unit send button with 10 below it, plus a 10-unit gap
        // above it and the 10-unit top inset.
        Rect rect = Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.9f, Screen.height * 0.66f, GUIAlign.Center);
        Rect textRect = Rector.rect(0, 10 * Rector.yscale, rect.width - 20 * Rector.xscale, rect.height - 94 * Rector.yscale, rect, GUIAlign.Top);
        Rect sendRect = Rector.scaleRect(-10, -10, 100, 64, rect, GUIAlign.RightBottom);

        GUI.color = DataMgr.darkGrayAlpha;
        GUI.Box(rect, string.Empty, DataMgr.boxStyle);
        GUI.color = Color.white;

        mMailStr = GUI.TextArea(textRect, mMailStr, mMailStyle);

        // A draft of only whitespace is not sent; the report holds the trimmed text.
        if (GUI.Button(sendRect, DataMgr.localString("send"), DataMgr.smallbtnStyle) && mMailStr.Trim().Length > 0)
        {
            PlayerNetData data = DataMgr.gameServer.myPlyData;
            onBtnClicked("SubMenu_SendReport", string.Format("ID : {0}\nName : {1}\nEmail : {2}\nMessage :\n{3}", data.id, data.name, data.mail, mMailStr.Trim()));
            mMailStr = string.Empty;
        }
    }

    /// <summary>
    /// The clan list reply (USER_CLAN_LIST) has filled gameServer.clans.
    /// </summary>
    public void showClanList()
    {
        DataMgr.pop.showClanList(onShowClanlist, onJoinClanFromClanList);
    }

    void onJoinClanFromClanList(GridView.Grid g)
    {
        // Column 0 of the popup's rows holds the clan name.
        onBtnClicked("Account_JoinClan", g.parent.grids[0].data.sValue);
    }

    void onJoinClanFromClanTop10(GridView.Grid g)
    {
        // The clicked grid holds the clan name itself.
        onBtnClicked("Account_JoinClan", g.data.sValue);
    }

    /// <summary>
    /// Page 10: the room's players in two lists. Boss rooms put the boss on the left and the
    /// strikers on the right; the other rooms split by team. The host can start once both sides
    /// have players and everyone else is ready.
    /// </summary>
    public void showRoomFirstUI()
    {
        mode = Mode.ROOM_FIRSTUI_CLAN;

        Room room = DataMgr.gameServer.myPlyData.room;
        int myID = DataMgr.gameServer.myPlyData.id;

        mClan1List.clear();
        mClan2List.clear();

        bool allReady = true;
        foreach (PlayerBase p in room.plys.Values)
        {
            // In boss rooms only the boss goes left. In the other rooms team 1 goes left and any
            // other team id goes right.
            bool left = room.mode == Room.Mode.boss ? p.id == room.boss : p.teamid == 1;
            GridView list = left ? mClan1List : mClan2List;
            // This player's row is tinted with DataMgr.selfBlue.
            GridView.Row row = p.id == myID ? list.addRow(DataMgr.selfBlue) : list.addRow();

            GridView.Corner corner = new GridView.Corner();
            corner.style.normal.background = DataMgr.ctryFlag(p.ctry);
            list.setGrid(row, 0, p.name, new GridView.Data(p.name)).corner_lt = corner;

            if (p.id == room.host)
            {
                // The host's status reads "Host" (data 2) and does not count toward allReady.
                list.setGrid(row, 1, "Host", new GridView.Data(2));
            }
            else
            {
                list.setGrid(row, 1, p.ready ? "Ready" : "Not Ready", new GridView.Data(p.ready ? 1 : 0));
                allReady = allReady && p.ready;
            }
        }

        // With the host, two ready players on team 1 and one unready player on team 2, this is
        // false. An empty side also blocks a start, even when everyone is ready.
        mCanStartGame = allReady && mClan1List.rowCount > 0 && mClan2List.rowCount > 0;

        if (room.mode == Room.Mode.clan)
        {
            // A clan side with no clan (id 0) shows "N/A".
            mClan1TitleStr = room.clan1.id > 0 ? room.clan1.name : DataMgr.localString("N/A");
            mClan2TitleStr = room.clan2.id > 0 ? room.clan2.name : DataMgr.localString("N/A");
        }
        else if (room.mode == Room.Mode.boss)
        {
            mClan1TitleStr = DataMgr.localString("Boss");
            mClan2TitleStr = DataMgr.localString("Striker");
        }
        else
        {
            mClan1TitleStr = DataMgr.localString("Team1");
            mClan2TitleStr = DataMgr.localString("Team2");
        }
    }

    /// <summary>
    /// Sends this player's room state; the USER_UPDATE_ROOM reply redraws the page and closes the
    /// loading popup.
    /// </summary>
    void sendRoomUpdate(int map, bool ready, int boss)
    {
        Room room = DataMgr.gameServer.myPlyData.room;
        // This player must be in room.plys, or the indexer throws KeyNotFoundException. Only map,
        // ready and boss change; the bets are sent back as they are.
        PlayerBase me = room.plys[DataMgr.gameServer.myPlyData.id];
        DataMgr.pop.showLoading();
        DataMgr.gameServer.updateRoom(room.id, map, me.id, ready, boss, me.mbet, me.sbet);
    }

    void changeRoomMap(int delta)
    {
        Room room = DataMgr.gameServer.myPlyData.room;
        // The map index wraps at both ends.
        sendRoomUpdate((room.map + delta + DataMgr.mapCount) % DataMgr.mapCount, room.plys[DataMgr.gameServer.myPlyData.id].ready, room.boss);
    }

    void changeToBoss()
    {
        Room room = DataMgr.gameServer.myPlyData.room;
        int myID = DataMgr.gameServer.myPlyData.id;
        // Already the boss: nothing is sent.
        if (room.boss == myID)
        {
            return;
        }
        sendRoomUpdate(room.map, room.plys[myID].ready, myID);
    }

    void changeToStriker()
    {
        Room room = DataMgr.gameServer.myPlyData.room;
        int myID = DataMgr.gameServer.myPlyData.id;
        if (room.boss != myID)
        {
            return;
        }
        // A boss id of 0 leaves the room with no boss.
        sendRoomUpdate(room.map, room.plys[myID].ready, 0);
    }

    void clanRoomReady(PopFrame.Button btn)
    {
        Room room = DataMgr.gameServer.myPlyData.room;
        // Sends the opposite of this player's ready flag, leaving map and boss as they are.
        sendRoomUpdate(room.map, !room.plys[DataMgr.gameServer.myPlyData.id].ready, room.boss);
    }
}
