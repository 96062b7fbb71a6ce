/*
 * Builds and refreshes the sub-menu's grid lists: a tab-filtered shop list, the owned-item and VIP
 * lists, player and clan top-10 rankings, and the friend list. Each list is rebuilt by writing
 * cells column by column into a GridView row. Dictionaries keyed by template or id (mItemDatas,
 * mVIPDatas, mPlyTopListDatas, mClanTopListDatas, mRelationDatas) map back to rows, so later
 * refreshes rewrite or delete those rows in place instead of clearing the grid. The shared
 * mIndexPage tab bar is resized and rewired per screen, and its indexChanged callback drives which
 * list is filled. Top-10 and friend views set a loading flag, then either reuse cached data at
 * once or send an HTTPS request and wait for the matching onGet/refresh method to fill rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class SubMenu : UIElement
{
    // Shop list with pagination
    private void showShopListImpl(int pageIndex)
    {
        // Every server item is scanned on each tab change; the grid is cleared first, so rows
        // never carry over between tabs.
        ArrayList rentables = DataMgr.gameServer.items;
        mShopList.clear();
        mItemView.clearBottomButtons();
        // Page 0 (HOT) and any index outside 1..7 fall through to this default filter.
        string tagFilter = "material,vip";
        if (pageIndex == 1)
            tagFilter = "mesh";
        else if (pageIndex == 2)
            tagFilter = "skin";
        else if (pageIndex == 3)
            tagFilter = "lacquer";
        else if (pageIndex == 4)
            tagFilter = "decal";
        else if (pageIndex == 5)
            tagFilter = "card";
        else if (pageIndex == 6)
            tagFilter = "prop";
        else if (pageIndex == 7)
            tagFilter = "combine";
        foreach (Item entry in rentables)
        {
            PropData prop = DataMgr.prop(entry.tmpl);
            // string.Contains is a substring test on the filter, so on page 0 both "material" and
            // "vip" types pass, as would any type that is a substring of "material,vip".
            if (!tagFilter.Contains(prop.type))
                continue;
            // Column layout per row: 0 icon, 1 count, 2 duration, 3 money, 4 mi, 5 Buy.
            int column = 0;
            GridView.Row row = mShopList.addRow();
            setPropIconGrid(mShopList, row, column++, prop, new GridView.Data(entry));
            mShopList.setGrid(row, column++, Utility.numToString(entry.num), new GridView.Data(entry.num));
            // The duration cell is clickable only if at least one currency has a positive factor ×
            // price and the duration is positive. For example, gfactor 2 with mi 50 gives 100 > 0,
            // so day 7 gets onShopExpiryClicked. Every other case shows the same text without a
            // handler.
            if (entry.gfactor * entry.mi > 0 || entry.sfactor * entry.money > 0)
            {
                if (entry.day > 0f)
                    mShopList.setGrid(row, column++, Utility.timeToString(entry.day), onShopExpiryClicked, new GridView.Data(entry.day));
                else
                    mShopList.setGrid(row, column++, Utility.timeToString(entry.day), new GridView.Data(entry.day));
            }
            else
                mShopList.setGrid(row, column++, Utility.timeToString(entry.day), new GridView.Data(entry.day));
            mShopList.setGrid(row, column++, Utility.moneyToString(entry.money), new GridView.Data(entry.money));
            mShopList.setGrid(row, column++, Utility.moneyToString(entry.mi), new GridView.Data(entry.mi));
            // The Buy cell carries the template id, not the Item, as its data.
            mShopList.setGrid(row, column++, "Buy", onShopPreviewClicked, new GridView.Data(entry.tmpl));
        }
        // Sorts on column 5, whose sort data is the template id.
        mShopList.setSortIndex(5, true);
    }

    public void showShopList()
    {
        // Setup HOT/Tank/Skin/Lacquer/Decal/Card/Prop/Recipe filter
        mode = 3;
        // Clears rows and bottom buttons before the tab bar is rebuilt, so no stale list shows
        // under the new tabs.
        mShopList.clear();
        mItemView.clearBottomButtons();
        // Eight tabs, whose indices 0..7 line up with the filter choices in showShopListImpl.
        mIndexPage.resize(8);
        // Anchors the tab bar to the shop list's rectangle, using the right-top and right-bottom
        // alignments.
        mIndexPage.rect = Rector.rect(mIndexPage.rect, mShopList.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
        mIndexPage.setPage(0, "HOT");
        mIndexPage.setPage(1, "Tank");
        mIndexPage.setPage(2, "Skin");
        mIndexPage.setPage(3, "Lacquer");
        mIndexPage.setPage(4, "Decal");
        mIndexPage.setPage(5, "Card");
        mIndexPage.setPage(6, "Prop");
        mIndexPage.setPage(7, "Recipe");
        // Tab clicks now rebuild the shop list; the direct call below fills tab 0 at once.
        mIndexPage.indexChanged = showShopListImpl;
        mIndexPage.visible = true;
        showShopListImpl(0);
    }

    /// <summary>
    /// Rewrites only the life column of rows that already exist in mItemDatas; it adds and removes
    /// nothing, so refreshItemList must have built the rows first.
    /// </summary>
    private void updateItemLife()
    {
        if (mode != Mode.ITEMS)
            return;

        foreach (Slot entry in DataMgr.gameServer.slots)
        {
            GridView.Row row;
            if (mItemDatas.TryGetValue(entry.tmpl, out row))
            {
                int column = 1;
                // Mathf.Approximately treats a life within float epsilon of zero as expired.
                if (Mathf.Approximately(entry.life, 0f))
                {
                    mItemList.setGrid(row, column++, "Expired", new GridView.Data(0));

                    // Column 2 is written only when expired; when life remains, column 2 keeps
                    // whatever refreshItemList last put there.
                    mItemList.setGrid(row, column++, "Renew", onRenewClicked, new GridView.Data(1));
                }
                else
                    mItemList.setGrid(row, column++, Utility.timeToString(entry.life), new GridView.Data(entry.life));
            }
        }
    }

    /// <summary>
    /// Syncs the item grid with the server slots: it updates existing rows, adds new ones and
    /// deletes the rest, then rebuilds the VIP rows.
    /// </summary>
    public void refreshItemList()
    {
        // Copies the template-to-row map; each template seen in the slots is removed from the
        // copy, so whatever remains afterwards has no slot and gets deleted.
        Dictionary<int, GridView.Row> dirtyRows = new Dictionary<int, GridView.Row>(mItemDatas);

        foreach (Slot entry in DataMgr.gameServer.slots)
        {
            PropData prop = DataMgr.prop(entry.tmpl);
            // Skipped types never leave dirtyRows, so a row made earlier for such a template is
            // deleted below.
            if (prop.type.Equals("grenade") || prop.type.StartsWith("weapon"))
                continue;

            GridView.Row row;
            // A new template gets a fresh row; a known one reuses its row and is marked as still
            // present.
            if (!mItemDatas.TryGetValue(entry.tmpl, out row))
            {
                row = mItemList.addRow();
                mItemDatas.Add(entry.tmpl, row);
            }
            else
                dirtyRows.Remove(entry.tmpl);

            int column = 0;
            Combine combine;
            setPropIconGrid(mItemList, row, column++, prop, new GridView.Data(entry.tmpl));
            // grids[0] is the icon grid just written by setPropIconGrid, which takes the corner
            // badges.
            GridView.Grid propGrid = row.grids[0];
            // The count badge needs a positive count and a maxLife of exactly -1f. For example,
            // num 3 shows "x3" at bottom-right.
            if (entry.num > 0 && entry.maxLife == -1f)
            {
                propGrid.corner_rb = new GridView.Corner();
                propGrid.corner_rb.text = string.Format("x{0}", Utility.numToString(entry.num));
                propGrid.corner_rb.style.normal.textColor = Color.white;
                propGrid.corner_rb.style.normal.background = DataMgr.blackBack;

                propGrid.corner_rb.style.fontSize = Rector.fontSize(12);
                propGrid.corner_rb.style.alignment = TextAnchor.MiddleCenter;
            }
            // A positive saled count shows as a red "-N" at top-right. Otherwise the corner is
            // nulled so a reused row drops an earlier marker.
            if (entry.saled > 0)
            {
                propGrid.corner_rt = new GridView.Corner();
                propGrid.corner_rt.text = string.Format("-{0}", Utility.numToString(entry.saled));
                propGrid.corner_rt.style.normal.textColor = Color.red;
                propGrid.corner_rt.style.normal.background = DataMgr.blackBack;

                propGrid.corner_rt.style.fontSize = Rector.fontSize(12);
                propGrid.corner_rt.style.alignment = TextAnchor.MiddleCenter;
            }
            else
                propGrid.corner_rt = null;
            // Expired items get "Expired" in column 1 and "Renew" in column 2. Either branch
            // leaves column 3 for Preview.
            if (Mathf.Approximately(entry.life, 0f))
            {
                mItemList.setGrid(row, column++, "Expired", new GridView.Data(0));

                mItemList.setGrid(row, column++, "Renew", onRenewClicked, new GridView.Data(1));
            }
            else
            {
                mItemList.setGrid(row, column++, Utility.timeToString(entry.life), new GridView.Data(entry.life));

                // The action in column 2 is picked by type in this order: combine recipes, then
                // cosmetic types, then equipped props, then the rest.
                if (prop.type.Equals("combine"))
                {
                    // Use appears only when DataMgr.isCombineable succeeds, and it carries the
                    // resulting combine template; otherwise the cell is blank.
                    if (DataMgr.isCombineable(entry.tmpl, out combine))
                        mItemList.setGrid(row, column++, "Use", onCombineClicked, new GridView.Data(combine.tmpl));
                    else
                        mItemList.setGrid(row, column++, string.Empty, new GridView.Data(0));
                }
                else if (prop.type.Equals("skin") || prop.type.Equals("lacquer") || prop.type.Equals("decal"))
                    mItemList.setGrid(row, column++, "Apply", onEquipClicked, new GridView.Data(3));
                else if (DataMgr.gameServer.usedProps.Contains(entry.tmpl))
                {
                    // Default props show a plain "Equipped" with no handler, so they cannot be
                    // unequipped here.
                    if (!DataMgr.isDefaultProp(entry.tmpl))
                        mItemList.setGrid(row, column++, "Unequip", onUnequipClicked, new GridView.Data(0));
                    else
                        mItemList.setGrid(row, column++, "Equipped", new GridView.Data(0));
                }
                else
                {
                    // Templates at or above 1000 get an Equip button; lower ones get a blank cell
                    // in the same case.
                    if (entry.tmpl >= 1000)
                    {
                        // Equip (or blank) shows if any units are not on sale, or the template is
                        // not in Saleables. For example, num 3 and saled 3 for a saleable template
                        // leaves 0 free units, so "On Sale" shows.
                        if (entry.num - entry.saled > 0 || !DataMgr.Saleables.ContainsKey(entry.tmpl))
                            mItemList.setGrid(row, column++, "Equip", onEquipClicked, new GridView.Data(1));
                        else
                            mItemList.setGrid(row, column++, "On Sale", new GridView.Data(2));
                    }
                    else
                    {
                        if (entry.num - entry.saled > 0 || !DataMgr.Saleables.ContainsKey(entry.tmpl))
                            mItemList.setGrid(row, column++, string.Empty, new GridView.Data(1));
                        else
                            mItemList.setGrid(row, column++, "On Sale", new GridView.Data(2));
                    }
                }
            }
            // Preview always lands in column 3 and carries the whole Slot.
            mItemList.setGrid(row, column++, "Preview", onItemPreviewClicked, new GridView.Data(entry));
        }

        // Iterates the copy, so removing entries from mItemDatas inside the loop is allowed.
        foreach (KeyValuePair<int, GridView.Row> entry in dirtyRows)
        {
            mItemList.deleteRow(entry.Value);
            mItemDatas.Remove(entry.Key);
        }

        // VIP rows are keyed by template and reused across calls; nothing here removes a VIP row.
        // Column 1 shows "VIP.level" with the level as sort data.
        foreach (KeyValuePair<int, int> entry in DataMgr.VIPProps)
        {
            PropData prop = DataMgr.prop(entry.Key);
            int level = entry.Value;
            int tmpl = entry.Key;
            int column = 0;
            GridView.Row row;
            if (!mVIPDatas.TryGetValue(tmpl, out row))
                row = mVIPList.addRow();
            mVIPDatas[tmpl] = row;
            setPropIconGrid(mVIPList, row, column++, prop, new GridView.Data(tmpl));
            mVIPList.setGrid(row, column++, string.Format("VIP.{0}", level), new GridView.Data(level));
            if (DataMgr.gameServer.usedProps.Contains(tmpl))
                mVIPList.setGrid(row, column++, "Equipped", new GridView.Data(0));
            else
                mVIPList.setGrid(row, column++, "Equip", onEquipClicked, new GridView.Data(1));
            // Preview here carries null data, unlike the item list.
            mVIPList.setGrid(row, column++, "Preview", onItemPreviewClicked, null);
        }
        // The character view is refreshed only in the items or market modes.
        if (mode != Mode.ITEMS && mode != Mode.MARKET)
            return;
        showCurCharacter();
    }

    private void drawPlyTop10ListTime()
    {
        // IMGUI runs OnGUI for several event types per frame; drawing only on Repaint avoids
        // redundant label work.
        if (Event.current.type != EventType.Repaint)
            return;
        if (mPlyTop10List.loading)
            return;
        // The load time is stored as a DateTime binary value and shown only after loading
        // finishes.
        DateTime stamp = DateTime.FromBinary(HttpHandler.plyTop10LoadTime);
        // Adds the machine's local UTC offset to the stamp. For example, in a UTC+2 zone, 10:00
        // becomes 12:00.
        DateTime loadTime = stamp + (DateTime.Now - DateTime.UtcNow);
        string text = string.Format("{0} : {1}", DataMgr.localString("thislistdatacreatedon"), loadTime.ToString("MM/dd/yy HH:mm:ss"));
        // labelStyle is shared, so it is changed only around this label and restored by
        // resetLabelStyle.
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.alignment = TextAnchor.UpperLeft;
        DataMgr.labelStyle.normal.textColor = Color.cyan;
        GUI.Label(mPlyTop10List.titleRect, text, DataMgr.labelStyle);
        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Same as drawPlyTop10ListTime, but reads the clan list's loading flag, stamp and title
    /// rectangle.
    /// </summary>
    private void drawClanTop10ListTime()
    {
        if (Event.current.type != EventType.Repaint)
            return;
        if (mClanTop10List.loading)
            return;
        DateTime stamp = DateTime.FromBinary(HttpHandler.clanTop10LoadTime);
        DateTime loadTime = stamp + (DateTime.Now - DateTime.UtcNow);
        string text = string.Format("{0} : {1}", DataMgr.localString("thislistdatacreatedon"), loadTime.ToString("MM/dd/yy HH:mm:ss"));
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.alignment = TextAnchor.UpperLeft;
        DataMgr.labelStyle.normal.textColor = Color.cyan;
        GUI.Label(mClanTop10List.titleRect, text, DataMgr.labelStyle);
        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Only hides the item view and sets up the Player/Clan tabs; lists are filled through
    /// onTop10MenuIndexChanged.
    /// </summary>
    public void showTop10Menu()
    {
        mItemView.visible = false;
        mIndexPage.resize(2);
        mIndexPage.rect = Rector.rect(mIndexPage.rect, mPlyTop10List.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
        mIndexPage.setPage(0, "Player");
        mIndexPage.setPage(1, "Clan");
        mIndexPage.indexChanged = onTop10MenuIndexChanged;
        mIndexPage.visible = true;
    }

    /// <summary>
    /// Tab changes outside TOP10 mode are ignored, and indices other than 0 and 1 do nothing.
    /// </summary>
    private void onTop10MenuIndexChanged(int index)
    {
        if (mode != Mode.TOP10)
            return;
        if (index == 0)
            onShowPlayerTop10List();
        else if (index == 1)
            onShowClanTop10List();
    }

    /// <summary>
    /// Clears rows and the id map before refilling, so Dictionary.Add in onGetPlayerTop10 does not
    /// meet old keys.
    /// </summary>
    private void onShowPlayerTop10List()
    {
        mPlyTop10List.clear();
        mPlyTopListDatas.Clear();
        mPlyTop10List.loading = true;
        // If the handler's load time equals the one stored with DataMgr.top10, the cached data is
        // shown right away. Otherwise a request is sent and loading stays true until
        // onGetPlayerTop10 runs.
        if (HttpHandler.plyTop10LoadTime.Equals(DataMgr.top10["plyTop10LoadTime"]))
            onGetPlayerTop10(true);
        else
            HttpServer.requestHttpsGet("plytop10");
    }

    /// <summary>
    /// Clan counterpart of onShowPlayerTop10List, with the same cache check and loading flag.
    /// </summary>
    private void onShowClanTop10List()
    {
        mClanTop10List.clear();
        mClanTopListDatas.Clear();
        mClanTop10List.loading = true;
        if (HttpHandler.clanTop10LoadTime.Equals(DataMgr.top10["clanTop10LoadTime"]))
            onGetClanTop10(true);
        else
            HttpServer.requestHttpsGet("clantop10");
    }

    public void onGetPlayerTop10(bool succeeded)
    {
        // Loading is cleared even on failure, so the list stops showing as loading but stays
        // empty.
        mPlyTop10List.loading = false;
        if (!succeeded)
            return;
        // Hashtable enumeration order is unspecified, which is why the rows are sorted after the
        // loop.
        foreach (Hashtable ply in (DataMgr.top10["plyTop10"] as Hashtable).Values)
        {
            int id = ply.intValue("id");
            int vip = ply.intValue("vip");
            int rank = ply.intValue("rank");
            int score = ply.intValue("score");
            int kills = ply.intValue("kills");
            int death = ply.intValue("death");
            int headshot = ply.intValue("headshot");
            string name = ply.stringValue("name");
            string country = ply.stringValue("country");
            string clanName = ply.stringValue("clanname");
            bool isMe = DataMgr.gameServer.myPlyData.id == id;
            bool isFriend = DataMgr.gameServer.myPlyData.isFriend(id);
            // The player's own row gets the selfBlue colour.
            GridView.Row row = isMe ? mPlyTop10List.addRow(DataMgr.selfBlue) : mPlyTop10List.addRow();
            // Dictionary.Add throws if the data holds the same id twice.
            mPlyTopListDatas.Add(id, row);

            GridView.Corner country_corner = new GridView.Corner();
            country_corner.style.normal.background = DataMgr.ctryFlag(country);
            GridView.Corner clan_corner = null;
            if (!string.IsNullOrEmpty(clanName))
            {
                clan_corner = new GridView.Corner();
                clan_corner.style.normal.textColor = Color.cyan;
                clan_corner.text = clanName;
            }
            GridView.Corner vip_corner = null;
            if (vip > 0)
            {
                vip_corner = new GridView.Corner();
                vip_corner.text = string.Format("VIP{0}", vip);
                vip_corner.style.normal.textColor = Color.yellow;
            }

            int column = 0;
            // A negative rank shows "N/A". The player's own row sorts with 0 instead of its rank.
            // The country flag goes in this cell's top-left corner.
            mPlyTop10List.setGrid(row, column++, rank < 0 ? "N/A" : rank.ToString(), new GridView.Data(isMe ? 0 : rank)).corner_lt = country_corner;
            GridView.Grid nameGrid = mPlyTop10List.setGrid(row, column++, name, new GridView.Data(name));
            nameGrid.corner_lt = clan_corner;
            nameGrid.corner_rt = vip_corner;
            mPlyTop10List.setGrid(row, column++, score.ToString(), new GridView.Data(score));
            mPlyTop10List.setGrid(row, column++, kills.ToString(), new GridView.Data(kills));
            // With no deaths, K/D equals kills, e.g. 12 kills and 0 deaths gives 12.00; 10 kills
            // and 4 deaths gives 2.50. The headshot ratio is 0 with no kills, e.g. 3 headshots on
            // 10 kills gives 0.30.
            float kd = death <= 0 ? kills : (float)kills / death;
            float hr = kills <= 0 ? 0 : (float)headshot / kills;
            mPlyTop10List.setGrid(row, column++, kd.ToString("f2"), new GridView.Data(kd));
            mPlyTop10List.setGrid(row, column++, hr.ToString("f2"), new GridView.Data(hr));
            // Column 6 holds the add-friend "+" for players who are neither friends nor the
            // player; refreshFriendList rewrites this same column.
            if (!isFriend && !isMe)
                mPlyTop10List.setGrid(row, column++, "+", onAddFriend, new GridView.Data(id));
            else
                mPlyTop10List.setGrid(row, column++, string.Empty, null, null);
            if (isMe)
                mPlyTop10List.setGrid(row, column++, string.Empty, null, null);
            else
                mPlyTop10List.setGrid(row, column++, "view", onViewPlayerClicked, new GridView.Data(id));
        }
        // Sorts on the rank column, then reverses that order.
        mPlyTop10List.setSortIndex(0);
        mPlyTop10List.sortInverse();
    }

    public void onGetClanTop10(bool succeeded)
    {
        mClanTop10List.loading = false;
        if (!succeeded)
            return;
        foreach (Hashtable clan in (DataMgr.top10["clanTop10"] as Hashtable).Values)
        {
            int id = clan.intValue("id");
            int rank = clan.intValue("rank");
            int score = clan.intValue("score");
            int win = clan.intValue("win");
            int draw = clan.intValue("draw");
            int lose = clan.intValue("lose");
            string name = clan.stringValue("name");
            int memCount = clan.intValue("memCount");
            int capacity = clan.intValue("capacity");
            // isMe matches the player's clan; haveClan is true for any positive clan id.
            bool isMe = DataMgr.gameServer.myPlyData.clan.id == id;
            bool haveClan = DataMgr.gameServer.myPlyData.clan.id > 0;
            GridView.Row row = isMe ? mClanTop10List.addRow(DataMgr.selfBlue) : mClanTop10List.addRow();
            mClanTopListDatas.Add(id, row);

            int column = 0;
            mClanTop10List.setGrid(row, column++, rank < 0 ? "N/A" : rank.ToString(), new GridView.Data(isMe ? 0 : rank));
            mClanTop10List.setGrid(row, column++, name, new GridView.Data(name));
            mClanTop10List.setGrid(row, column++, score.ToString(), new GridView.Data(score));
            mClanTop10List.setGrid(row, column++, win.ToString(), new GridView.Data(win));
            mClanTop10List.setGrid(row, column++, draw.ToString(), new GridView.Data(draw));
            mClanTop10List.setGrid(row, column++, lose.ToString(), new GridView.Data(lose));
            // Shows members/capacity, e.g. "18/30", but sorts by member count only.
            mClanTop10List.setGrid(row, column++, string.Format("{0}/{1}", memCount, capacity), new GridView.Data(memCount));
            // Join is offered on every row only when the player has no clan, and carries the clan
            // name.
            if (!haveClan)
                mClanTop10List.setGrid(row, column++, "Join", onJoinClanFromClanTop10, new GridView.Data(name));
            else
                mClanTop10List.setGrid(row, column++, string.Empty, null, null);
        }
        mClanTop10List.setSortIndex(0);
        mClanTop10List.sortInverse();
    }

    /// <summary>
    /// Depending on mode, either updates the friend buttons in the player top-10 or resyncs the
    /// friend list and its info panel.
    /// </summary>
    public void refreshFriendList()
    {
        if (mode == Mode.TOP10)
        {
            mPlyTop10List.loading = false;
            // Reads the cached top-10 data again and rewrites only column 6 of rows already built;
            // ids without a row are skipped.
            foreach (Hashtable ply in (DataMgr.top10["plyTop10"] as Hashtable).Values)
            {
                int column = 0;
                int id = ply.intValue("id");
                bool isMe = DataMgr.gameServer.myPlyData.id == id;
                bool isFriend = DataMgr.gameServer.myPlyData.isFriend(id);

                GridView.Row row;
                if (mPlyTopListDatas.TryGetValue(id, out row))
                {
                    column += 6;
                    if (!isFriend && !isMe)
                        mPlyTop10List.setGrid(row, column++, "+", onAddFriend, new GridView.Data(id));
                    else
                        mPlyTop10List.setGrid(row, column++, string.Empty, null, new GridView.Data(string.Empty));
                }
            }
        }
        else if (mode == 6)
        {
            // Turns off the loading flag that showFriendList set before its request.
            mRelationList.loading = false;
            mItemView.clearList();
            mItemView.addData("ID", DataMgr.gameServer.myPlyData.id.ToString());
            mItemView.addData("Friends", DataMgr.gameServer.myPlyData.relations.Count.ToString());
            mItemView.addData("Level", DataMgr.gameServer.myPlyData.level.ToString());
            // Builds a key from the level, e.g. level 5 gives "level5name", shown without
            // localString.
            mItemView.addData("Rank", "level" + DataMgr.gameServer.myPlyData.level + "name");
            mItemView.addData("EXP", string.Format("{0}/{1}", DataMgr.gameServer.myPlyData.exp, DataMgr.gameServer.myPlyData.maxExp));

            // Ids are collected first because a Dictionary cannot be modified while it is being
            // enumerated.
            List<int> deleteIDs = new List<int>(mRelationDatas.Count);

            foreach (KeyValuePair<int, GridView.Row> entry in mRelationDatas)
            {
                if (!DataMgr.gameServer.myPlyData.hasRelation(entry.Key))
                    deleteIDs.Add(entry.Key);
            }
            for (int i = 0; i < deleteIDs.Count; ++i)
            {
                int plyID = deleteIDs[i];
                mRelationList.deleteRow(mRelationDatas[plyID]);
                mRelationDatas.Remove(plyID);
            }

            // Only relations with value 2 are drawn. Each has four columns: name, status, "-"
            // remove and an optional Join.
            foreach (Hashtable relation in DataMgr.gameServer.myPlyData.relations.Values)
            {
                int id = relation.intValue("id");
                int relationVal = relation.intValue("relation");
                bool online = relation.boolValue("online");
                string name = relation.stringValue("name");

                if (relationVal == 2)
                {
                    int column = 0;
                    GridView.Row row;
                    if (!mRelationDatas.TryGetValue(id, out row))
                    {
                        row = mRelationList.addRow();
                        mRelationDatas.Add(id, row);
                    }
                    // Status data is -2 for offline and -1 for online outside a room; in a room,
                    // it is the room mode.
                    if (!online)
                    {
                        mRelationList.setGrid(row, column++, name, new GridView.Data(name));
                        GridView.Grid grid = mRelationList.setGrid(row, column++, "Offline", new GridView.Data(-2));
                        grid.col = DataMgr.halfWhiteSolid;
                        // Clears the mode corner a reused row may carry from when this friend was
                        // in a room.
                        grid.corner_lt = null;
                        mRelationList.setGrid(row, column++, "-", onDelFriend, new GridView.Data(id));
                        mRelationList.setGrid(row, column++, string.Empty, null, new GridView.Data(string.Empty));
                    }
                    else
                    {
                        int room = relation.intValue("room");
                        // roomMode indexes roomValidModes, so an out-of-range value from the server
                        // would throw.
                        int roomMode = relation.intValue("mode");
                        // The server name is drawn as a small cyan corner on the name cell.
                        string svr = relation.stringValue("server");
                        GridView.Corner corner = new GridView.Corner();
                        corner.text = svr;
                        corner.style.normal.textColor = Color.cyan;
                        corner.style.alignment = TextAnchor.LowerLeft;
                        corner.style.fontSize = Rector.fontSize(12);
                        mRelationList.setGrid(row, column++, name, new GridView.Data(name)).corner_lt = corner;
                        if (room > 0)
                        {
                            GridView.Corner modeCorner = new GridView.Corner();
                            // The mode label is looked up as "mapmode_" plus the roomValidModes
                            // entry.
                            modeCorner.text = DataMgr.localString("mapmode_" + DataMgr.roomValidModes[roomMode]);
                            modeCorner.style.normal.textColor = Color.cyan;
                            modeCorner.style.alignment = TextAnchor.LowerLeft;
                            modeCorner.style.fontSize = Rector.fontSize(12);
                            // The status reads as the localised word "Room" followed by the room
                            // number.
                            GridView.Grid roomGrid = mRelationList.setGrid(row, column++, DataMgr.localString("Room") + room, new GridView.Data(roomMode));
                            roomGrid.col = Color.white;
                            roomGrid.corner_lt = modeCorner;
                            mRelationList.setGrid(row, column++, "-", onDelFriend, new GridView.Data(id));
                            mRelationList.setGrid(row, column++, "Join", onJoinFriend, new GridView.Data(id));
                        }
                        else
                        {
                            mRelationList.setGrid(row, column++, "Online", new GridView.Data(-1)).col = Color.white;
                            mRelationList.setGrid(row, column++, "-", onDelFriend, new GridView.Data(id));
                            mRelationList.setGrid(row, column++, string.Empty, null, new GridView.Data(string.Empty));
                        }
                    }
                }
            }
        }
    }

    private void updateRelations()
    {
        // Polls only in mode 6, and only on frames whose count is a multiple of 100; at 60 fps
        // that is about every 1.7 seconds.
        if (mode != 6)
            return;
        if (Time.frameCount % 100 != 0)
            return;
        HttpServer.requestHttpsGet("relations");
    }

    /// <summary>
    /// Clears rows and the id map so the next refreshFriendList re-adds every friend, then marks
    /// loading and requests relations.
    /// </summary>
    public void showFriendList()
    {
        mRelationList.clear();
        mRelationDatas.Clear();
        mItemView.clearList();
        mItemView.clearButtons();
        mItemView.addData("ID", DataMgr.gameServer.myPlyData.id.ToString());
        mItemView.addData("Friends", DataMgr.gameServer.myPlyData.relations.Count.ToString());
        mItemView.addData("Level", DataMgr.gameServer.myPlyData.level.ToString());
        mItemView.addData("Rank", "level" + DataMgr.gameServer.myPlyData.level + "name");
        mItemView.addData("EXP", string.Format("{0}/{1}", DataMgr.gameServer.myPlyData.exp, DataMgr.gameServer.myPlyData.maxExp));
        mRelationList.loading = true;
        HttpServer.requestHttpsGet("relations");
    }
}
