using UnityEngine;
using UnityEngine.Events;

using LitJson;


public partial class SubMenu:UIElement {

    public override void setLayout(float x, float y, float w, float h, GUIAlign a)
    {
        // Base layout runs first; every rect below is derived from Screen size and Rector scales,
        // so this must be called again whenever the screen size changes.
        base.setLayout(x, y, w, h, a);

        // Shared area for the full-width lists: 90% of screen width, 66% of height, centred and
        // lifted 15 scaled units. On a 1000x600 screen that is 900x396.
        Rect r = Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.9f, Screen.height * 0.66f, GUIAlign.Center);

        mShopList.setLayout(r);
        mSecuList.setLayout(r);
        mBankList.setLayout(r);
        mRoom1List.setLayout(r);
        mRoom2List.setLayout(r);

        mPlyTop10List.setLayout(r);
        mClanTop10List.setLayout(r);

        // The two clan lists split the screen as 35% left and 35% right, leaving the centre 30%
        // for the room menu set up below.
        mClan1List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.35f, Screen.height * 0.66f, GUIAlign.Left));

        mClan2List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.35f, Screen.height * 0.66f, GUIAlign.Right));

        // Item, VIP and relation lists take the right half so the item preview can sit on the
        // left.
        mItemList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mVIPList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mRelationList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));

        mClanMemList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mClanReqList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));
        mClanHisList.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Right));

        // Chat uses a 20% contact column on the left and an 80% message column on the right, so
        // the two together span the full width.
        mChater1List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.2f, Screen.height * 0.66f, GUIAlign.Left));
        mChater2List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.2f, Screen.height * 0.66f, GUIAlign.Left));
        mChatMsg1List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.8f, Screen.height * 0.66f, GUIAlign.Right)); 
        mChatMsg2List.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.8f, Screen.height * 0.66f, GUIAlign.Right));

        // Room menu rect is 30% wide, matching the central gap between the two clan lists.
        mRoomMenuRect = Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.3f, Screen.height * 0.66f, GUIAlign.Center);

        // The VS bar uses the clan list title height so it lines up with the list headers on
        // either side; mClan1List must already be laid out.
        mRoomMenuVSRect = Rector.rect(0, 0, Screen.width * 0.3f, mClan1List.titleHeight, mRoomMenuRect, GUIAlign.Top);
        // Map preview hangs below the VS bar, and the next/prev arrows hang 10 scaled units
        // outside its right and left edges.
        mRoomMenuMapRect = Rector.scaleRect(0, 0, 128, 128, mRoomMenuVSRect, GUIAlign.Top, GUIAlign.Bottom);
        mRoomMenuMapNextRect = Rector.scaleRect(10, 0, 48, 48, mRoomMenuMapRect, GUIAlign.Left, GUIAlign.Right);
        mRoomMenuMapPrevRect = Rector.scaleRect(-10, 0, 48, 48, mRoomMenuMapRect, GUIAlign.Right, GUIAlign.Left);

        mRoomStartRect = Rector.scaleRect(0, 0, 256, 72, mRoomMenuRect, GUIAlign.Bottom);

        // Input box and send button split the message list's title bar 80/20, so mChatMsg1List
        // must be laid out before these lines.
        mInputBoxRect = Rector.rect(0, 0, mChatMsg1List.titleRect.width * 0.8f, mChatMsg1List.titleRect.height, mChatMsg1List.titleRect, GUIAlign.Left);
        mSendBtnRect = Rector.rect(0, 0, mChatMsg1List.titleRect.width * 0.2f, mChatMsg1List.titleRect.height, mChatMsg1List.titleRect, GUIAlign.Right); 

        mBtnBackRect = Rector.scaleRect(5, -5, 64, 64, GUIAlign.LeftBottom);
        // scaleRect yields a scaled rect; smallSquareRect then makes it square, so the icon
        // buttons are not stretched on non-uniform scales.
        mBtnBackRect = Rector.smallSquareRect(mBtnBackRect);
        mBtnChatRect = Rector.scaleRect(-5, -5, 64, 64, GUIAlign.RightBottom);
        mBtnChatRect = Rector.smallSquareRect(mBtnChatRect);
        // Unread-count badge sits over the top-left corner of the chat button.
        mChatNumRect = Rector.scaleRect(10, 10, 32, 32, mBtnChatRect, GUIAlign.Center, GUIAlign.LeftTop);

        // Bottom-right icons chain leftwards: chat, then secu 10 units to its left, then mail 10
        // units to the left of secu. Each one depends on the rect computed before it.
        mBtnSecuRect = Rector.scaleRect(-10, 0, 64, 64, mBtnChatRect, GUIAlign.Right, GUIAlign.Left);
        mBtnSecuRect = Rector.smallSquareRect(mBtnSecuRect);

        mBtnMailRect = Rector.scaleRect(-10, 0, 64, 64, mBtnSecuRect, GUIAlign.Right, GUIAlign.Left);
        mBtnMailRect = Rector.smallSquareRect(mBtnMailRect);


        float bw = 200 * Rector.xscale;
        float bh = 60 * Rector.yscale;
        
        // The y offset uses xscale, not yscale, as written.
        mSubMenuRect = Rector.rect(120 * Rector.xscale, 20 * Rector.xscale, Screen.width * 0.2f, Screen.height * 0.6f, GUIAlign.Left);

        // This centred value is overwritten further down by the rect placed next to mBtn6Rect, so
        // only that later assignment has any effect.
        mBtnStartRect = Rector.scaleRect(0, 0, 128, 128, GUIAlign.Center);
        mBtnStartRect = Rector.smallSquareRect(mBtnStartRect);


        // Six menu buttons stack downward from the top of mSubMenuRect, each 5 scaled units below
        // the one before and all the size of mBtn1Rect.
        mBtn1Rect = Rector.rect(0, 5 * Rector.yscale, bw, bh, mSubMenuRect, GUIAlign.Top);
        mBtn2Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn1Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn3Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn2Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn4Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn3Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn5Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn4Rect, GUIAlign.Top, GUIAlign.Bottom);
        mBtn6Rect = Rector.rect(0, 5 * Rector.yscale, mBtn1Rect.width, mBtn1Rect.height, mBtn5Rect, GUIAlign.Top, GUIAlign.Bottom);

        mBtnStartRect = Rector.rect(10 * Rector.xscale, 0, mBtn1Rect.width, mBtn1Rect.height, mBtn6Rect, GUIAlign.Left, GUIAlign.Right);

        // News panel starts 10 scaled units right of the button column, and its height runs from
        // the top of button 1 to the bottom of button 5.
        mNewsRect = new Rect(mBtn1Rect.x + mBtn1Rect.width + 10f * Rector.xscale, mBtn1Rect.y, Screen.width * 0.6f, (mBtn5Rect.y + mBtn5Rect.height) - mBtn1Rect.y);

    }


    void drawSubMenu()
    {
        // At most one action fires per frame. If several buttons reported a click, the later check
        // overwrites b and wins.
        string b = string.Empty;

        if (Utility.outlineButton(mBtnStartRect, DataMgr.localString("QuickGame"), DataMgr.btnStartStyle, Color.gray))
        {
            b = "SubMenu_QuickGame";
        }


        if (Utility.outlineButton(mBtn1Rect, DataMgr.localString("RoomList"), DataMgr.btnStyle))
        {
            b = "SubMenu_RoomList";
        }

        if (Utility.outlineButton(mBtn2Rect, DataMgr.localString("TOP10"), DataMgr.btnStyle))
        {
            b = "SubMenu_TOP10";
        }

        if (Utility.outlineButton(mBtn3Rect, DataMgr.localString("Profile"), DataMgr.btnStyle))
        {
            b = "SubMenu_Account";
        }

        if (Utility.outlineButton(mBtn4Rect, DataMgr.localString("Bank"), DataMgr.btnStyle))
        {
            b = "SubMenu_Bank";
        }

        if (Utility.outlineButton(mBtn5Rect, DataMgr.localString("Shop"), DataMgr.btnStyle))
        {
            b = "SubMenu_Shop";
        }

        if (Utility.outlineButton(mBtn6Rect, DataMgr.localString("Market"), DataMgr.btnStyle))
        {
            b = "SubMenu_Market";
        }


        if (string.IsNullOrEmpty(b) == false)
        {
            onBtnClicked(b);
        }

        // News is drawn only when HttpHandler.news has text.
        if (string.IsNullOrEmpty(HttpHandler.news) == false)
        {
            GUI.Label(mNewsRect, HttpHandler.news, mNewsStyle);
        }
    }


    /// <summary>
    /// Draws the page for the current mode, then the shared bottom bar, the icon buttons and the
    /// badges on top. Calls made later in IMGUI draw above earlier ones.
    /// </summary>
    public void onGUI()
    {
        if (visible == false)
        {
            return;
        }

        switch (mode)
        {
            // Mode 0 is the main button menu. The other modes select the list pages, and
            // mIndexPage.index chooses the tab within a page.
            case 0:
                drawSubMenu();
                break;
            case 1:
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
            case 2:
                mIndexPage.draw();
                
                if (mIndexPage.index ==0)
                {
                    mItemList.onGUI();
                }
                else
                {
                    mVIPList.onGUI();
                }
                mItemView.onGUI();
                break;
            case 3:
                mIndexPage.draw();
                mShopList.onGUI();
                mItemView.onGUI();
                break;
            // Here the list is drawn before the tab strip, unlike the other list pages.
            case 4:
                mBankList.onGUI();
                mIndexPage.draw();
                break;

            case 5:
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

            // Chat uses its own tab strip, mChatIndexPage, drawn after the lists so it appears on
            // top of them.
            case 7:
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

            // Clan page tabs: 0 members, 1 requests, 2 flags, 3 history. Any other index draws
            // only the item view and the tabs.
            case 9:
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


            case 10:

                mClan1List.onGUI();
                mClan2List.onGUI();

                drawRoomFirstUI();

                break;


            case 11:
                mSecuList.onGUI();

                drawAccountInfo();
                break;


            case 12:
                drawMailBox();
                break;
            case 13:
                mShopList.onGUI();
                mItemView.onGUI();
                mIndexPage.draw();
                break;
                
        }

        drawBottombar();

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

    
        // Badges are drawn last so they stay above the icon buttons.
        drawNumbers();
    }


    void addClanMember(ItemView view)
    {
        // Only the clan leader may add members; anyone else gets no response.
        if (DataMgr.gameServer.myPlyData.clan.leader != DataMgr.gameServer.myPlyData.id)
        {
            return;
        }

        DataMgr.pop.showInputNameID(onAddClanMember, false);
    }

    private void onAddClanMember(PopFrame.Button obj)
    {
        onBtnClicked("Account_AddClanMember");
    }

    void exitClan(ItemView view)
    {
        if (DataMgr.gameServer.myPlyData.clan.id == 0)
        {
            return;
        }

        DataMgr.pop.showOKNO(onExitClan);
        DataMgr.pop.contentText = DataMgr.localString("sureexitclan?");

    }


    void upgradeClan(ItemView view)
    {
        if(DataMgr.gameServer.myPlyData.clan.id == 0)
        {
            return;
        }

        // The price is read from server config as a string and parsed on every call, so a missing
        // or non-numeric value throws here.
        int money = int.Parse((string)DataMgr.serverConfig["clanUpgradeMi"]);
        // Clan and bag upgrades are paid in mi (second price argument), while clan creation is
        // paid in silver coins (third argument).
        DataMgr.pop.showActionWithMoney(onUpgradeClanOK, null, string.Format(DataMgr.localString("cost{0}micoinsclanmemcapacity+5"), money), money, 0);
    }

    void upgradeBag(ItemView view)
    {
        int money = int.Parse((string)DataMgr.serverConfig["bagUpgradeMi"]);
        DataMgr.pop.showActionWithMoney(onUpgradeBageOK, null, string.Format(DataMgr.localString("cost{0}micoinsbagcapacity+5"), money), money, 0);
    }

    void unlockbag(ItemView view)
    {
        // With no bag pin set and no lock active, the player is offered the chance to set a pin
        // instead of unlocking.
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

    void unlockBagOK(PopFrame.Button obj)
    {
        // The pin is made from six popup fields joined together and is sent only when the result
        // is exactly 6 characters. Empty fields shorten the string, so the request is not sent.
        string str = string.Format("{0}{1}{2}{3}{4}{5}", DataMgr.pop.data(0),
                                                      DataMgr.pop.data(1),
                                                      DataMgr.pop.data(2),
                                                      DataMgr.pop.data(3),
                                                      DataMgr.pop.data(4),
                                                      DataMgr.pop.data(5));

        if (str.Length != 6)
        {
            return;
        }
        DataMgr.pop.showLoading();
        HttpServer.requestHttpsGet("bagunlock", str);
    }

    void onExitClan(PopFrame.Button obj)
    {
        DataMgr.pop.showLoading();
        DataMgr.gameServer.quitClan();
        return;
         
    }

    void onUpgradeClanOK(PopFrame.Button obj)
    {
        // The balance is checked again at confirm time with a freshly read price, because it may
        // have changed while the popup was open.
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


    void onUpgradeBageOK(PopFrame.Button obj)
    {
        int money = int.Parse((string)DataMgr.serverConfig["bagUpgradeMi"]);

        if (DataMgr.gameServer.myPlyData.mi < money)
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("GOLD_LEAK");
            return;
        }

        // Unlike the clan upgrade, no loading popup is shown before this request.
        HttpServer.requestHttpsGet("upgradebag");
    }



    void passClanRequest(GridView.Grid grid)
    { 
        DataMgr.pop.showLoading();
        DataMgr.gameServer.passClanRequest(grid.data.iValue);
    }

    void declineClanRequest(GridView.Grid grid)
    {
        DataMgr.pop.showLoading();
        DataMgr.gameServer.declineClanRequest(grid.data.iValue);
    }

    void viewClanMember(GridView.Grid grid)
    {
        // The viewer's own rank decides which actions appear. The player view is raised before the
        // rank check, so it opens even when no buttons are added.
        ClanMember mem = DataMgr.gameServer.myPlyData.clanMember;

        ClanMember info = grid.data.data as ClanMember;

        mItemView.clearList();
        mItemView.clearButtons();
        mItemView.userData = info.id;
        mItemView.addData("name", info.name);
        mItemView.addData("post", "clanpost" + info.memRank);
        mItemView.addData("region", DataMgr.ctryFlag(info.ctry));
        mItemView.addData("level", info.level.ToString());
        mItemView.addData("status", info.online == true ? "online" : "offline");

        onBtnClicked("view_player", info.id);

        // Kick, promote and demote are offered only to members whose memRank is strictly lower
        // than the viewer's.
        if (mem.memRank <= info.memRank)
        {
            return;
        } 

        mItemView.setButton1("kick", kickClanMember);

        // Any member of rank 1 or above is offered demotion; a member of rank 0 is offered
        // promotion.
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
        // The member id is handed to the popup, which returns it as data(0) when the player
        // confirms.
        DataMgr.pop.showOKNO(mItemView.userData, onKickClanMember);
        DataMgr.pop.contentText = DataMgr.localString("surekickclanmember?");

    }
     
    void onKickClanMember(PopFrame.Button obj)
    {
        int id = (int)DataMgr.pop.data(0);
        DataMgr.pop.showLoading();
        DataMgr.gameServer.kickClanMember(id);
    }

    void promotionClanMember(ItemView view)
    {
        int num = (int)mItemView.userData;
        DataMgr.pop.showLoading();
        DataMgr.gameServer.promotionClanMember(num);
    }


    void demotionClanMember(ItemView view)
    {
        int num = (int)mItemView.userData;
        DataMgr.pop.showLoading();
        DataMgr.gameServer.demotionClanMember(num);
    }

    void disbandClan(ItemView view)
    {
        if (DataMgr.gameServer.myPlyData.clan.id == 0)
        {
            return;
        }

        // A locked bag has to be unlocked before disbanding; the unlock popup takes the place of
        // the confirmation.
        if (DataMgr.gameServer.myPlyData.bagLocked)
        {
            DataMgr.pop.showUnlockBag(resetPinCode, unlockBagOK);
            return;
        }

        DataMgr.pop.showOKNO(onDisbandClan);
        DataMgr.pop.contentText = DataMgr.localString("suredisbandclan?");
    }

    void onDisbandClan(PopFrame.Button obj)
    {
        onBtnClicked("Account_DisbandClan");
    }


    void joinClan(ItemView view)
    {
        if (DataMgr.gameServer.myPlyData.clan.id > 0)
        {
            return;
        }

        DataMgr.pop.showJoinClan(onShowClanlist, onJoinClanOK, 8, true);
    }

    void onJoinClanOK(PopFrame.Button obj)
    {
        onBtnClicked("Account_JoinClan", DataMgr.pop.data(0));
    }

    void onShowClanlist(PopFrame.Button obj)
    {
        onBtnClicked("Account_ClanList");
    }

    private void verifyEmailNow(PopFrame.Button btn)
    {
        verifyEmail(null);
    }

    void createClan(ItemView view)
    {
        // Clan creation requires, in this order, a verified email, no current clan, and player
        // level 5 or higher.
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
        DataMgr.pop.showActionWithMoney(null, onCreateClanOK, string.Format(DataMgr.localString("cost{0}silvercoinsnewclan"), money), 0, money); 
    }

    void onCreateClanOK(PopFrame.Button obj)
    {
        DataMgr.pop.showInputName(onInputClanNameOK, 8, true);
    }

    void onInputClanNameOK(PopFrame.Button obj)
    {
        onBtnClicked("Account_CreateClan");
    }

    void onCreateClanRoom()
    {
        DataMgr.pop.showCreateRoom(onCreateRoomOK, true);
    }

    void onCreateRoom()
    {
        DataMgr.pop.showCreateRoom(onCreateRoomOK, false);
    }


    void onCreateRoomOK(PopFrame.Button obj)
    {
        // Popup field 4 indexes DataMgr.roomValidModes to give the room mode.
        int mode = (int)DataMgr.pop.data(4);

        if (DataMgr.roomValidModes[mode] == Room.Mode.clan)
        {
            if (DataMgr.gameServer.myPlyData.clan.id == 0)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("notinaclan");

                return;
            }

            // Clan rooms require the player's clan to have at least 3 members. The same check runs
            // when joining a room.
            if (DataMgr.gameServer.myPlyData.clan.members.Length < 3)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("youneed3ormoreteamates"); 

                return;
            }
        }

        onBtnClicked("RoomList_Create");
    }


    void onInputPassOK(PopFrame.Button obj)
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

        // The room id is stored before the password prompt so that the join-with-password event
        // can find it.
        selected = room.id;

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

        // The expiry cell switches between the shop's day-limited price and the "after used"
        // price. fValue > 0 means the cell currently shows a day count, so a click switches to d =
        // -1 and multiplies the prices by sfactor and gfactor.
        bool afterUsed = g.data.fValue > 0;

        float d = afterUsed == true?-1:item.day;
        int moneyPrice = afterUsed == true ? item.money * item.sfactor : item.money;
        int miPrice = afterUsed == true ? item.mi * item.gfactor : item.mi;

        // The cell stays clickable only when a scaled price exists and the item has a day limit.
        // Otherwise it becomes plain text.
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

        // The row layout is fixed: column 0 holds the item template, column 1 the count and column
        // 2 the day value (-1 for the after-used price).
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

        // This uses the same pricing as the expiry toggle: base price when day > 0, otherwise
        // price times its factor. A negative result hides that buy button.
        float mMoney = day > 0 ? item.money : item.money * item.sfactor;
        float mMi = day > 0 ? item.mi : item.mi * item.gfactor;


        // The row is saved so the preview's buy buttons can read the same template, count and day.
        userData = g.parent;

        mItemView.reset();

        mItemView.setLayout(Rector.rect(0, -15 * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Center));
        mItemView.setItem(showCamera, showObject);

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
}
