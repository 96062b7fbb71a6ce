/*
 * Handles the clicks and popup confirmations of SubMenu's item, shop, friend and room screens. It
 * fills the item preview, sends equip, combine, abandon, sale and buy requests to
 * DataMgr.gameServer or HttpServer, and builds the room lists. Most row handlers read the template
 * id from the first grid of the clicked grid's row and store it in selected, which the onItemView*
 * handlers read later. Confirmation popups carry their payload in DataMgr.pop.data(0), and the
 * matching OK handler reads it back from there. Handlers that change the bag first check bagLocked
 * and show the unlock dialog instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class SubMenu : UIElement {
    /// <summary>
    /// Fills mItemView for the clicked row's item: first the action buttons, then fields chosen by
    /// prop.type. The id comes from the row's first grid, not from g, and is stored in selected so
    /// that the Abandon, Sale and Unsale buttons act on it. Skin, lacquer and decal previews retint
    /// the model that mItemView.child already holds, while mesh previews build a new tank model and
    /// dress it with the player's current template props.
    /// </summary>
    private void onItemPreviewClicked(GridView.Grid g) {
        // Clearing both first keeps fields and buttons from the previous preview from staying on
        // screen.
        mItemView.clearList();
        mItemView.clearButtons();
        GridView.Grid subGrid = g.parent.grids[0];
        selected = subGrid.data.iValue;
        int prop_id = this.selected;
        PropData prop = DataMgr.prop(prop_id);
        // The null-conditional only covers a null g.data; slot is also null when the payload is
        // not a Slot. The Count rows below check for that before using it.
        Slot slot = g.data?.data as Slot;
        // Action buttons appear only for non-default props, outside market mode, and when the
        // index page is not on tab 1.
        if (!DataMgr.isDefaultProp(prop_id) && this.mode != Mode.MARKET && this.mIndexPage.index != 1) {
            // A slot whose saled is non-zero gets only Unsale; otherwise it gets Abandon, and Sale
            // under the conditions below.
            if (slot.saled == 0) {
                this.mItemView.setButton1("Abandon", this.onItemViewAbandon);
                // Sale needs at least one unused copy and an entry in Saleables. For example, num
                // 3 with used 3 leaves 0, so no Sale button appears.
                if (slot.num - slot.used > 0) {
                    if (DataMgr.Saleables.ContainsKey(prop_id)) {
                        this.mItemView.setButton2("Sale", this.onItemViewSale);
                    }
                }
            } else {
                this.mItemView.setButton1("Unsale", this.onItemViewUnsale);
            }
        }
        // Types not matched by any branch get only the buttons set above.
        if (prop.type.Equals("gem")) {
            Gem gem = DataMgr.gem(prop_id);
            this.mItemView.addData("Name", prop.localName);
            this.mItemView.addData("level", Utility.numToStars(gem.level));
            // Each gem stat is shown only when it is positive, with a leading plus sign; hp 20
            // becomes "+20", and an armor of 0 adds no row.
            if (gem.hp > 0) {
                this.mItemView.addData("hp", string.Format("+{0}", gem.hp));
            }
            if (gem.armor > 0) {
                this.mItemView.addData("armor", string.Format("+{0}", gem.armor));
            }
            if (gem.damage > 0) {
                this.mItemView.addData("damage", string.Format("+{0}", gem.damage));
            }
        } else if (prop.type.Equals("card")) {
            Card card = DataMgr.card(prop_id);
            this.mItemView.setDetail(Utility.buildCardDetails(prop, card));
        } else if (prop.type.Equals("bullet")) {
            Bullet bullet = DataMgr.bullet(prop_id);
            this.mItemView.setDetail(Utility.buildBulletDetails(prop, bullet));
        } else if (prop.type.Equals("combine")) {
            Combine comb = DataMgr.combine(prop_id);
            this.mItemView.setDetail(Utility.buildCombineDetails(prop, comb));
        } else if (prop.type.Equals("prop")) {
            this.mItemView.setDetail(Utility.buildPropDetails(prop));
        } else if (prop.type.Equals("material")) {
            this.mItemView.addData("Name", prop.localName);
        } else if (prop.type.Equals("vip")) {
            this.mItemView.setDetail(Utility.buildVIPCardDetails(prop));
        } else if (prop.type.Equals("grenade")) {
            this.mItemView.addData("Name", prop.localName);
            Weapon weapon = DataMgr.weapon(prop_id);
            // Template 5005 uses aura 11 in place of its weapon's own aura; an aura of 0 or less
            // shows "N/A".
            int aura = (prop_id == 5005) ? 11 : weapon.aura;
            this.mItemView.addData("Effect", (aura > 0) ? DataMgr.aura(aura).name : "N/A");
            this.mItemView.addData("Damage", weapon.damage.ToString());
            this.mItemView.addData("Firerate", weapon.firerate.ToString());
            // Shown as the reciprocal of speedrate with two decimals; a speedrate of 0.5 gives
            // "2.00". The mesh branch below uses speedrate * 4 instead.
            this.mItemView.addData("GunSpeed", (1.0f / weapon.speedrate).ToString("f2"));
            this.mItemView.addData("Range", weapon.attackrange.ToString("f0"));
        } else if (prop.type.Equals("skin")) {
            // The pattern texture is picked by prop.tmpl and goes onto every body, turret or
            // cannon renderer of the model already in the item view. Reading Renderer.material
            // gives each renderer its own material instance, so the shared asset is left
            // unchanged.
            int skin = prop.tmpl;
            Texture2D tex = Resources.Load("patterns/pattern_" + skin) as Texture2D;
            this.mItemView.addData("Name", prop.localName);
            if (slot != null) this.mItemView.addData("Count", slot.num.ToString());
            foreach (MeshRenderer mr in this.mItemView.child.GetComponentsInChildren<MeshRenderer>()) {
                if (mr.gameObject.name.Contains("body") || mr.gameObject.name.Contains("turret") || mr.gameObject.name.Contains("cannon")) {
                    mr.material.SetTexture("_PatternTex", tex);
                }
            }
        } else if (prop.type.Equals("lacquer")) {
            // The same body, turret and cannon parts are tinted with the lacquer colour that
            // DataMgr.lacquerColor returns for prop.tmpl.
            int color = prop.tmpl;
            this.mItemView.addData("Name", prop.localName);
            if (slot != null) this.mItemView.addData("Count", slot.num.ToString());
            foreach (MeshRenderer mr in this.mItemView.child.GetComponentsInChildren<MeshRenderer>()) {
                if (mr.gameObject.name.Contains("body") || mr.gameObject.name.Contains("turret") || mr.gameObject.name.Contains("cannon")) {
                    mr.material.SetColor("_Color", DataMgr.lacquerColor(color));
                }
            }
        } else if (prop.type.Equals("decal")) {
            // Decal renderers get the decal texture tinted red and are hidden when the texture
            // fails to load; Resources.Load returns null for a missing path.
            int decal = prop.tmpl;
            Texture2D tex = Resources.Load("decals/decal_" + decal) as Texture2D;
            this.mItemView.addData("Name", prop.localName);
            if (slot != null) this.mItemView.addData("Count", slot.num.ToString());
            foreach (MeshRenderer mr in this.mItemView.child.GetComponentsInChildren<MeshRenderer>()) {
                if (mr.gameObject.name.Contains("decal")) {
                    mr.material.mainTexture = tex;
                    mr.material.color = Color.red;
                    mr.enabled = (tex != null);
                }
            }
        } else if (prop.type.Equals("mesh")) {
            // Builds a fresh tank from the previewed mesh id. It combines that mesh with the
            // player's current skin (props[1]), lacquer (props[3]), decal (props[4]) and weapon
            // (props[2]), so the new hull is shown in the player's present customisation.
            int mesh = prop.tmpl;
            PlayerTmpl tmpl = DataMgr.gameServer.myPlyData.tmpl;
            GameObject loadItem = Resources.Load("chars/tank_" + mesh) as GameObject;
            Texture2D bellyTex = Resources.Load("chars/tankuv_body_" + mesh) as Texture2D;
            Texture2D trackTex = Resources.Load("chars/tankuv_track_" + mesh) as Texture2D;
            Texture2D skinTex = Resources.Load("patterns/pattern_" + tmpl.props[1]) as Texture2D;
            Texture2D decalTex = Resources.Load("decals/decal_" + tmpl.props[4]) as Texture2D;
            // The model is created at the origin, then given the prefab's own local position and
            // rotation.
            Transform child = UnityEngine.Object.Instantiate(loadItem.transform, Vector3.zero, Quaternion.identity);
            child.name = "body";
            child.localPosition = loadItem.transform.localPosition;
            child.localRotation = loadItem.transform.localRotation;
            child.gameObject.AddComponent<TankAnimPlayer>().setMoveSpeed(-3.0f);
            // Each renderer gets a disabled ShaderEffect. Names are tested in order, so a name
            // containing both "track" and "decal" is handled as a track. Tracks and wheels get the
            // track texture in white, decals get the decal texture and are hidden if it is
            // missing, and all other parts get the body texture, the current pattern and the
            // lacquer colour.
            foreach (MeshRenderer mr in child.GetComponentsInChildren<MeshRenderer>()) {
                mr.gameObject.AddComponent<ShaderEffect>().enabled = false;
                if (mr.gameObject.name.Contains("track") || mr.gameObject.name.Contains("wheel")) {
                    mr.material.shader = DataMgr.charMainShader;
                    mr.material.SetColor("_Color", Color.white);
                    mr.material.SetTexture("_MainTex", trackTex);
                } else if (mr.gameObject.name.Contains("decal")) {
                    mr.material.mainTexture = decalTex;
                    mr.material.color = Color.white;
                    mr.enabled = (decalTex != null);
                } else {
                    mr.material.shader = DataMgr.charMainShader;
                    mr.material.SetTexture("_MainTex", bellyTex);
                    mr.material.SetTexture("_PatternTex", skinTex);
                    mr.material.SetColor("_Color", DataMgr.lacquerColor(tmpl.props[3]));
                }
            }
            // The item view takes the new model as its child.
            this.mItemView.addChild(child);
            this.mItemView.addData("Name", prop.localName);
            // These stats come from the weapon in the player's template, not from the previewed
            // mesh.
            Weapon weapon = DataMgr.weapon(tmpl.props[2]);
            this.mItemView.addData("Damage", weapon.damage.ToString());
            // Firerate is shown as the number followed by the localized "secstring" suffix.
            this.mItemView.addData("Firerate", weapon.firerate + DataMgr.localString("secstring"));
            this.mItemView.addData("GunSpeed", (weapon.speedrate * 4).ToString("f2"));
        }
    }

    /// <summary>
    /// Unequips by passing 0 as the first argument and the row's id as the second, the reverse of
    /// the equip calls below. The flag is true when the index page is on tab 1. The loading popup
    /// is shown before the request goes out.
    /// </summary>
    private void onUnequipClicked(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        selected = subGrid.data.iValue;
        DataMgr.pop.showLoading(0.1f);
        DataMgr.gameServer.equipItem(0, selected, mIndexPage.index == 1);
    }

    /// <summary>
    /// Routes through onItemViewEquip so the VIP-level check there applies to grid clicks too.
    /// </summary>
    private void onEquipClicked(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        selected = subGrid.data.iValue;
        this.onItemViewEquip(null);
    }

    /// <summary>
    /// Reads back the Combine that onCombineClicked passed to showOKNO, and sends its own tmpl
    /// together with its target's tmpl.
    /// </summary>
    private void onCombineOK(PopFrame.Button btn) {
        Combine comb = DataMgr.pop.data(0) as Combine;
        DataMgr.gameServer.combineItem(comb.tmpl, comb.target.tmpl);
        DataMgr.pop.showLoading(0.1f);
    }

    /// <summary>
    /// Unlike the other row handlers, this one takes the combine id from g itself. It walks items
    /// and nums in parallel, so items[i] needs nums[i] copies, and it skips null entries and counts
    /// below 1. It stops at the first ingredient the player lacks and shows an OK popup; otherwise
    /// it builds the list and asks for confirmation.
    /// </summary>
    private void onCombineClicked(GridView.Grid g) {
        Combine comb = DataMgr.combine(g.data.iValue);

        string need = string.Empty;
        for (int i = 0; i < comb.items.Length; i++) {
            int count = comb.nums[i];
            PropData pd = comb.items[i];
            if (pd == null || count < 1) continue;
            Slot slot = DataMgr.slot(pd.tmpl);

            // A missing slot counts as zero copies. For example, needing 3 while slot.num is 2
            // shows the shortage message and ends without a confirmation.
            if ((slot?.num ?? 0) < count) {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = string.Format(DataMgr.localString("need{0}countitem{1}"), pd.localName, Utility.numToStars(pd.level), count);
                return;
            }
            // Entries are appended back to back with no separator between them.
            need += string.Format("[{0}{1}] x {2}", pd.localName, Utility.numToStars(pd.level), count);
        }
        // comb is stored as popup data so that onCombineOK can fetch it after the player confirms.
        DataMgr.pop.showOKNO(comb, this.onCombineOK);
        DataMgr.pop.contentText = string.Format(DataMgr.localString("needconsuming{0}"), need);
    }

    /// <summary>
    /// After a renew or VIP-card popup is confirmed for money, this buys quantity 1 of the popup's
    /// stored data(0) with data(1) through "Shop_MoneyBuy", unless the bag is locked.
    /// </summary>
    private void onRenewBuyByMoneyOK(PopFrame.Button btn) {
        if (DataMgr.gameServer.myPlyData.bagLocked) {
            DataMgr.pop.showUnlockBag(this.resetPinCode, this.unlockBagOK);
        } else {
            this.onBtnClicked("Shop_MoneyBuy", DataMgr.pop.data(0), 1, DataMgr.pop.data(1));
        }
    }

    /// <summary>
    /// Same as the money version, but buys through "Shop_MiBuy".
    /// </summary>
    private void onRenewBuyByMiOK(PopFrame.Button btn) {
        if (DataMgr.gameServer.myPlyData.bagLocked) {
            DataMgr.pop.showUnlockBag(this.resetPinCode, this.unlockBagOK);
        } else {
            this.onBtnClicked("Shop_MiBuy", DataMgr.pop.data(0), 1, DataMgr.pop.data(1));
        }
    }

    /// <summary>
    /// Searches the server item list for the first entry whose tmpl equals the row's id. It returns
    /// without any message if no such item or prop exists, and otherwise opens the renew popup with
    /// both buy callbacks.
    /// </summary>
    private void onRenewClicked(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        Item item = null;
        for (int i = 0; i < DataMgr.gameServer.items.Count; i++) {
            Item it = DataMgr.gameServer.items[i] as Item;
            if (it.tmpl == subGrid.data.iValue) {
                item = it;
                break;
            }
        }
        if (item == null) return;
        PropData prop = DataMgr.prop(subGrid.data.iValue);
        if (prop == null) return;
        DataMgr.pop.showRenewItem(this.onRenewBuyByMoneyOK, this.onRenewBuyByMiOK, item, prop);
    }

    /// <summary>
    /// Sets selected from the row and reuses the item-view abandon flow, including its bag-lock
    /// check.
    /// </summary>
    private void onAbandonClicked(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        this.selected = subGrid.data.iValue;
        this.onItemViewAbandon(null);
    }

    /// <summary>
    /// userData holds the row's string value only while onBtnClicked runs and is reset to null
    /// afterwards, so the "Bank_PurchaseMiIcon" handling must read it during that call. The Paypal
    /// and WiiPay variants below follow the same pattern.
    /// </summary>
    private void onPurchaseMiIcon(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        this.userData = subGrid.data.sValue;
        this.onBtnClicked("Bank_PurchaseMiIcon");
        this.userData = null;
    }

    private void onPurchaseMiIconByPaypal(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        this.userData = subGrid.data.sValue;
        this.onBtnClicked("Bank_PurchaseMiIcon_Paypal");
        this.userData = null;
    }

    private void onPurchaseMiIconByWiiPay(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        this.userData = subGrid.data.sValue;
        this.onBtnClicked("Bank_PurchaseMiIcon_WiiPay");
        this.userData = null;
    }

    /// <summary>
    /// Same pattern, but it passes the row's integer value instead of its string.
    /// </summary>
    private void onPurchaseGameIcon(GridView.Grid g) {
        GridView.Grid subGrid = g.parent.grids[0];
        this.userData = subGrid.data.iValue;
        this.onBtnClicked("Bank_PurchaseGameIcon");
        this.userData = null;
    }

    /// <summary>
    /// Sends a "relation" request whose argument is "&lt;id&gt;;2", so id 42 gives "42;2". The
    /// top-10 list is marked loading while the request is pending.
    /// </summary>
    private void onAddFriend(GridView.Grid g) {
        mPlyTop10List.loading = true;
        HttpServer.requestHttpsGet("relation", string.Format("{0};{1}", g.data.iValue, 2));
    }

    /// <summary>
    /// Uses the same request with code 0, "&lt;id&gt;;0", and marks the relation list loading
    /// instead.
    /// </summary>
    private void onDelFriend(GridView.Grid g) {
        mRelationList.loading = true;
        HttpServer.requestHttpsGet("relation", string.Format("{0};{1}", g.data.iValue, 0));
    }

    private void onJoinFriend(GridView.Grid g) {
        DataMgr.pop.showLoadFrame();
        DataMgr.gameServer.joinWithFriend(g.data.iValue);
    }

    /// <summary>
    /// Reads the PropData that onItemViewAbandon stored in the popup and abandons that template.
    /// </summary>
    private void onDelItemOK(PopFrame.Button btn) {
        PropData pd = DataMgr.pop.data(0) as PropData;
        DataMgr.gameServer.abandonItems(pd.tmpl);
        DataMgr.pop.showLoading(0.1f);
    }

    /// <summary>
    /// Equips the popup's stored template with 0 as the second argument and false as the flag.
    /// </summary>
    private void onEquipItemOK(PopFrame.Button btn) {
        PropData pd = DataMgr.pop.data(0) as PropData;
        DataMgr.pop.showLoading(0.1f);
        DataMgr.gameServer.equipItem(pd.tmpl, 0, false);
    }

    /// <summary>
    /// Re-enables mouse input on the five lists, then restores the view that belongs to the current
    /// mode; clan mode also refreshes the clan info.
    /// </summary>
    private void onItemViewClosed(ItemView v) {
        this.mShopList.mouseDisabled = false;
        this.mRoom1List.mouseDisabled = false;
        this.mItemList.mouseDisabled = false;
        this.mPlyTop10List.mouseDisabled = false;
        this.mClanTop10List.mouseDisabled = false;
        if (mode == Mode.ITEMS) {
            showCurCharacter();
        } else if (mode == 6) {
            this.mItemView.visible = true;
        } else if (mode == Mode.CLAN) {
            showCurCharacter();
            refreshClanInfo();
        }
    }

    /// <summary>
    /// Expects userData to hold the shop GridView.Row: grid 0 carries the Item, and grid 1's int
    /// and grid 2's float values are passed along to "Shop_MoneyBuy".
    /// </summary>
    private void onItemViewMoneyBuy(ItemView v) {
        if (DataMgr.gameServer.myPlyData.bagLocked) {
            DataMgr.pop.showUnlockBag(this.resetPinCode, this.unlockBagOK);
        } else {
            GridView.Row row = this.userData as GridView.Row;
            GridView.Grid g0 = row.grids[0];
            GridView.Grid g1 = row.grids[1];
            GridView.Grid g2 = row.grids[2];
            Item item = g0.data.data as Item;
            this.onBtnClicked("Shop_MoneyBuy", item, g1.data.iValue, g2.data.fValue);
        }
    }

    /// <summary>
    /// Same as the money buy, but goes through "Shop_MiBuy".
    /// </summary>
    private void onItemViewMiBuy(ItemView v) {
        if (DataMgr.gameServer.myPlyData.bagLocked) {
            DataMgr.pop.showUnlockBag(this.resetPinCode, this.unlockBagOK);
        } else {
            GridView.Row row = this.userData as GridView.Row;
            GridView.Grid g0 = row.grids[0];
            GridView.Grid g1 = row.grids[1];
            GridView.Grid g2 = row.grids[2];
            Item item = g0.data.data as Item;
            this.onBtnClicked("Shop_MiBuy", item, g1.data.iValue, g2.data.fValue);
        }
    }

    /// <summary>
    /// The confirmation popup carries prop so that onDelItemOK knows which template to abandon.
    /// </summary>
    private void onItemViewAbandon(ItemView v) {
        PropData prop = DataMgr.prop(this.selected);
        if (DataMgr.gameServer.myPlyData.bagLocked) {
            DataMgr.pop.showUnlockBag(this.resetPinCode, this.unlockBagOK);
        } else {
            DataMgr.pop.showOK(prop, this.onDelItemOK);
            DataMgr.pop.contentText = DataMgr.localString("Willyouabandonit?");
        }
    }

    /// <summary>
    /// Returns silently when the prop is not saleable or no slot exists. The count offered for sale
    /// is slot.num minus one if the template is in usedProps; for example, num 5 in use offers 4.
    /// </summary>
    private void onItemViewSale(ItemView v) {
        PropData pd = DataMgr.prop(this.selected);
        if (DataMgr.gameServer.myPlyData.bagLocked) {
            DataMgr.pop.showUnlockBag(this.resetPinCode, this.unlockBagOK);
            return;
        }

        if (!DataMgr.Saleables.TryGetValue(pd.tmpl, out Saleable item)) return;

        Slot slot = DataMgr.slot(pd.tmpl);
        if (slot == null) return;

        DataMgr.pop.showTradeItem(this.onItemTradeOK, pd, item, DataMgr.gameServer.usedProps.Contains(pd.tmpl) ? slot.num - 1 : slot.num);
    }

    /// <summary>
    /// Scans the market listings for the one whose tmpl matches and whose seller is this player,
    /// then sends an unsale request with the listing id, tmpl and saled count. It stops at the
    /// first match and does nothing if none is found.
    /// </summary>
    private void onItemViewUnsale(ItemView v) {
        Slot sd = DataMgr.slot(DataMgr.prop(this.selected).tmpl);
        if (sd == null) return;
        foreach (Hashtable table in DataMgr.marketlist.Values) {
            if (MiniJsonExtensions.intValue(table, "tmpl") == sd.tmpl && MiniJsonExtensions.intValue(table, "saler") == DataMgr.gameServer.myPlyData.id) {
                DataMgr.pop.showLoading();
                HttpServer.requestHttpsGet("marketsale", string.Format("unsale;{0};{1};{2}", MiniJsonExtensions.intValue(table, "id"), sd.tmpl, sd.saled));
                break;
            }
        }
    }

    /// <summary>
    /// On tab 1 in items mode, a player whose vip is non-negative but below the level VIPProps
    /// requires for selected is offered a VIP card. The card's template is that level + 100, so
    /// level 3 maps to 103. A negative vip skips the check. In every other case the item is
    /// equipped directly.
    /// </summary>
    private void onItemViewEquip(ItemView v) {
        PlayerNetData myData = DataMgr.gameServer.myPlyData;
        if (this.mode == Mode.ITEMS && this.mIndexPage.index == 1) {
            if (myData.vip >= 0 && myData.vip < DataMgr.VIPProps[this.selected]) {
                Item item = null;
                int vipProp = DataMgr.VIPProps[this.selected] + 100;
                for (int i = 0; i < DataMgr.gameServer.items.Count; i++) {
                    Item it = DataMgr.gameServer.items[i] as Item;
                    if (it.tmpl == vipProp) {
                        item = it;
                        break;
                    }
                }
                if (item == null) return;
                PropData prop = DataMgr.prop(vipProp);
                if (prop == null) return;
                DataMgr.pop.showBuyVIPCard(this.onRenewBuyByMoneyOK, this.onRenewBuyByMiOK, item, prop);
            } else {
                DataMgr.pop.showLoading(0.1f);
                DataMgr.gameServer.equipItem(this.selected, 0, true);
            }
        } else {
            DataMgr.pop.showLoading(0.1f);
            DataMgr.gameServer.equipItem(this.selected, 0, this.mIndexPage.index == 1);
        }
    }

    /// <summary>
    /// Brings the rows in line with the server's room list without clearing them. First it removes
    /// rows whose room id has gone, then it reuses or adds a row for each room and rewrites all of
    /// its cells. Clan rooms go to mRoom2List and all others to mRoom1List, with mRoomDatas keyed
    /// by room id across both lists.
    /// </summary>
    public void updateRoomList() {
        ArrayList removeData = new ArrayList();
        foreach (KeyValuePair<int, GridView.Row> kv in this.mRoomDatas) {
            bool found = false;
            foreach (Room room in DataMgr.gameServer.rooms) {
                if (room.id == kv.Key) {
                    found = true;
                    break;
                }
            }
            if (!found) {
                removeData.Add(kv.Key);
            }
        }
        // Ids are collected first and removed afterwards, because removing keys from a Dictionary
        // while enumerating it throws InvalidOperationException.
        foreach (int id in removeData) {
            // mRoomDatas does not record which list a row belongs to, so deleteRow is called on
            // both lists.
            this.mRoom1List.deleteRow(this.mRoomDatas[id]);
            this.mRoom2List.deleteRow(this.mRoomDatas[id]);
            this.mRoomDatas.Remove(id);
        }

        foreach (Room room in DataMgr.gameServer.rooms) {
            // field is the column index, counted from the left and advanced by each setGrid call.
            int field = 0;
            MapDesc map = DataMgr.map(room.map);
            if (room.mode != Room.Mode.clan) {
                GridView.Row row;
                if (!this.mRoomDatas.TryGetValue(room.id, out row)) {
                    row = this.mRoom1List.addRow();
                    this.mRoomDatas.Add(room.id, row);
                }
                GridView.Corner idCorner = new GridView.Corner();
                idCorner.style.fontSize = Rector.fontSize(12);
                idCorner.style.alignment = TextAnchor.MiddleCenter;
                idCorner.style.normal.textColor = Color.white;
                idCorner.style.normal.background = DataMgr.blackBack;
                idCorner.text = string.Format("NO.{0}", room.id);

                GridView.Corner modeCorner = new GridView.Corner();
                modeCorner.style.fontSize = Rector.fontSize(12);
                modeCorner.style.alignment = TextAnchor.MiddleCenter;
                modeCorner.style.normal.textColor = Color.cyan;
                modeCorner.style.normal.background = DataMgr.blackBack;
                modeCorner.text = DataMgr.localString(string.Format("mapmode_{0}", room.mode));

                this.mRoom1List.setGrid(row, field++, map.image128, new GridView.Data(room.id)).corner_lt = idCorner;
                this.mRoom1List.setGrid(row, field++, room.name, new GridView.Data(room.name));
                this.mRoom1List.setGrid(row, field++, string.Format("mapsubmode_{0}", room.subMode), new GridView.Data((int)room.subMode)).corner_lt = modeCorner;
                this.mRoom1List.setGrid(row, field++, string.Format("{0}/{1}", room.plyNum, room.maxNum), new GridView.Data(room.plyNum));
                // Rooms with a non-empty pass show the lock image button instead of "Join"; both
                // call onJoinRoomClicked with the room.
                if (room.pass.Length == 0) {
                    this.mRoom1List.setGrid(row, field++, "Join", this.onJoinRoomClicked, new GridView.Data(room));
                } else {
                    this.mRoom1List.setGrid(row, field++, string.Empty, mLockTex, this.onJoinRoomClicked, new GridView.Data(room), GridView.Mode.imageBtn);
                }
            } else {
                GridView.Row row;
                if (!this.mRoomDatas.TryGetValue(room.id, out row)) {
                    row = this.mRoom2List.addRow();
                    this.mRoomDatas.Add(room.id, row);
                }
                GridView.Corner idCorner = new GridView.Corner();
                idCorner.style.fontSize = Rector.fontSize(12);
                idCorner.style.alignment = TextAnchor.MiddleCenter;
                idCorner.style.normal.textColor = Color.white;
                idCorner.style.normal.background = DataMgr.blackBack;
                idCorner.text = string.Format("NO.{0}", room.id);

                GridView.Corner modeCorner = new GridView.Corner();
                modeCorner.style.fontSize = Rector.fontSize(12);
                modeCorner.style.alignment = TextAnchor.MiddleCenter;
                modeCorner.style.normal.textColor = Color.cyan;
                modeCorner.style.normal.background = DataMgr.blackBack;
                modeCorner.text = DataMgr.localString(string.Format("mapmode_{0}", room.mode));

                this.mRoom2List.setGrid(row, field++, map.image128, new GridView.Data(room.id)).corner_lt = idCorner;
                this.mRoom2List.setGrid(row, field++, string.Format("mapsubmode_{0}", room.subMode), new GridView.Data((int)room.subMode)).corner_lt = modeCorner;
                this.mRoom2List.setGrid(row, field++, string.Format("{0}/{1}", room.plyNum, room.maxNum), new GridView.Data(room.plyNum));
                // Both clan names are shown on two lines, but only the first clan's name is stored
                // as the cell data.
                this.mRoom2List.setGrid(row, field++, room.clan1.name + "\n" + room.clan2.name, new GridView.Data(room.clan1.name));
                this.mRoom2List.setGrid(row, field++, "join", this.onJoinRoomClicked, new GridView.Data(room));
            }
        }
    }

    /// <summary>
    /// Rebuilds both room lists from scratch and sets mode to 1. It also sets up a two-tab index
    /// page positioned against the room list, with indexChanged cleared so that switching tabs runs
    /// no earlier handler. Unlike updateRoomList, it always adds new rows.
    /// </summary>
    public void showRoomList() {
        this.mode = 1;
        this.mRoom1List.clear();
        this.mRoom2List.clear();
        this.mRoomDatas.Clear();
        this.mIndexPage.resize(2);
        this.mIndexPage.rect = Rector.rect(this.mIndexPage.rect, this.mRoom1List.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
        this.mIndexPage.setPage(0, "Normal");
        this.mIndexPage.setPage(1, "Clan");
        this.mIndexPage.indexChanged = null;
        this.mIndexPage.visible = true;
        foreach (Room room in DataMgr.gameServer.rooms) {
            int field = 0;
            MapDesc map = DataMgr.map(room.map);
            if (room.mode != Room.Mode.clan) {
                GridView.Row row = this.mRoom1List.addRow();
                this.mRoomDatas.Add(room.id, row);
                GridView.Corner idCorner = new GridView.Corner();
                idCorner.style.fontSize = Rector.fontSize(12);
                idCorner.style.alignment = TextAnchor.MiddleCenter;
                idCorner.style.normal.textColor = Color.white;
                idCorner.style.normal.background = DataMgr.blackBack;
                idCorner.text = string.Format("NO.{0}", room.id);

                GridView.Corner modeCorner = new GridView.Corner();
                modeCorner.style.fontSize = Rector.fontSize(12);
                modeCorner.style.alignment = TextAnchor.MiddleCenter;
                modeCorner.style.normal.textColor = Color.cyan;
                modeCorner.style.normal.background = DataMgr.blackBack;
                modeCorner.text = DataMgr.localString(string.Format("mapmode_{0}", room.mode));

                this.mRoom1List.setGrid(row, field++, map.image128, new GridView.Data(room.id)).corner_lt = idCorner;
                this.mRoom1List.setGrid(row, field++, room.name, new GridView.Data(room.name));
                this.mRoom1List.setGrid(row, field++, string.Format("mapsubmode_{0}", room.subMode), new GridView.Data((int)room.subMode)).corner_lt = modeCorner;
                this.mRoom1List.setGrid(row, field++, string.Format("{0}/{1}", room.plyNum, room.maxNum), new GridView.Data(room.plyNum));
                if (room.pass.Length == 0) {
                    this.mRoom1List.setGrid(row, field++, "Join", this.onJoinRoomClicked, new GridView.Data(room));
                } else {
                    this.mRoom1List.setGrid(row, field++, string.Empty, mLockTex, this.onJoinRoomClicked, new GridView.Data(room), GridView.Mode.imageBtn);
                }
            } else {
                GridView.Row row = this.mRoom2List.addRow();
                this.mRoomDatas.Add(room.id, row);
                GridView.Corner idCorner = new GridView.Corner();
                idCorner.style.fontSize = Rector.fontSize(12);
                idCorner.style.alignment = TextAnchor.MiddleCenter;
                idCorner.style.normal.textColor = Color.white;
                idCorner.style.normal.background = DataMgr.blackBack;
                idCorner.text = string.Format("NO.{0}", room.id);

                GridView.Corner modeCorner = new GridView.Corner();
                modeCorner.style.fontSize = Rector.fontSize(12);
                modeCorner.style.alignment = TextAnchor.MiddleCenter;
                modeCorner.style.normal.textColor = Color.cyan;
                modeCorner.style.normal.background = DataMgr.blackBack;
                modeCorner.text = DataMgr.localString(string.Format("mapmode_{0}", room.mode));

                this.mRoom2List.setGrid(row, field++, map.image128, new GridView.Data(room.id)).corner_lt = idCorner;
                this.mRoom2List.setGrid(row, field++, string.Format("mapsubmode_{0}", room.subMode), new GridView.Data((int)room.subMode)).corner_lt = modeCorner;
                this.mRoom2List.setGrid(row, field++, string.Format("{0}/{1}", room.plyNum, room.maxNum), new GridView.Data(room.plyNum));
                this.mRoom2List.setGrid(row, field++, room.clan1.name + "\n" + room.clan2.name, new GridView.Data(room.clan1.name));
                this.mRoom2List.setGrid(row, field++, "join", this.onJoinRoomClicked, new GridView.Data(room));
            }
        }
    }

    /// <summary>
    /// Sets mode 8, empties the item list and shows the item view with three bottom buttons that
    /// all go to itemViewPageChanged.
    /// </summary>
    public void showAccountData() {
        this.mode = 8;
        this.mItemList.clear();
        this.mItemDatas.Clear();
        this.mItemView.clear();
        this.mIndexPage.visible = false;
        this.mItemView.visible = true;
        this.mItemView.setBottomBtn(0, "Props", this.itemViewPageChanged);
        this.mItemView.setBottomBtn(1, "Clan", this.itemViewPageChanged);
        this.mItemView.setBottomBtn(2, "Friends", this.itemViewPageChanged);
    }

    /// <summary>
    /// Writes one cell at index for pd. An icon1 comes first, with a yellow star corner when level
    /// is above 0. Otherwise the cell is chosen by type, and unknown types show the localized name.
    /// index++ changes only the local copy, so the caller's index stays the same. A null pd only
    /// logs a message.
    /// </summary>
    private void setPropIconGrid(GridView list, GridView.Row r, int index, PropData pd, GridView.Data data) {
        if (pd != null) {
            // Uses Unity's implicit Object-to-bool conversion, which is false for a null or
            // destroyed texture.
            if (pd.icon1) {
                if (pd.level > 0) {
                    GridView.Corner corner = new GridView.Corner();
                    corner.text = Utility.numToStars(pd.level);
                    corner.style.fontSize = Rector.fontSize(16);
                    corner.style.alignment = TextAnchor.MiddleCenter;
                    corner.style.normal.textColor = Color.yellow;
                    list.setGrid(r, index++, pd.icon1, data).corner_lt = corner;
                } else {
                    list.setGrid(r, index++, pd.icon1, data);
                }
            } else if (pd.type.Equals("lacquer")) {
                Texture2D tex = Resources.Load("ui/painting") as Texture2D;
                // Lacquer cells show the shared painting texture tinted with the lacquer's colour.
                list.setGrid(r, index++, tex, data).col = DataMgr.lacquerColor(pd.tmpl);
            } else if (pd.type.Equals("decal")) {
                // Template 11000 shows its name as text instead of loading a decal texture.
                if (pd.tmpl == 11000) {
                    list.setGrid(r, index++, pd.localName, data);
                } else {
                    Texture2D tex = Resources.Load(string.Format("decals/decal_{0}", pd.tmpl)) as Texture2D;
                    list.setGrid(r, index++, tex, data);
                }
            } else if (pd.type.Equals("skin")) {
                // Template 2000 likewise shows its name; other patterns are loaded by tmpl and
                // clipped with the grid mask.
                if (pd.tmpl == 2000) {
                    list.setGrid(r, index++, pd.localName, data);
                } else {
                    Texture2D tex = Resources.Load(string.Format("patterns/pattern_{0}", pd.tmpl)) as Texture2D;
                    list.setGrid(r, index++, tex, data).maskTex = Resources.Load("ui/grid_mask") as Texture2D;
                }
            } else if (pd.type.Equals("combine")) {
                // Combine cells use the texture "ui/com_" followed by the name of the target's
                // icon1, plus a star corner for the combine's level.
                Combine comb = DataMgr.combine(pd.tmpl);
                Texture2D tex = Resources.Load(string.Format("ui/com_{0}", comb.target.icon1.name)) as Texture2D;
                GridView.Corner corner = new GridView.Corner();
                corner.text = Utility.numToStars(pd.level);
                corner.style.fontSize = Rector.fontSize(16);
                corner.style.alignment = TextAnchor.MiddleCenter;
                corner.style.normal.textColor = Color.yellow;
                list.setGrid(r, index++, tex, data).corner_lt = corner;
            } else {
                list.setGrid(r, index++, pd.localName, data);
            }
        } else {
            Debug.Log("[setPropIconGrid] unknown item tmpl : null");
        }
    }
}
