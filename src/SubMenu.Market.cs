/*
 * Drives the clan and market pages of the sub menu by filling the shared mItemView and mShopList
 * from game-server data. Market actions go out as HTTPS GET requests, where the first argument
 * names the action and the second is a semicolon-separated command string, and a loading popup is
 * shown before each request. Market rows keep the listing id and prices in per-cell GridView.Data,
 * so click handlers read a row's sibling cells by column index. Item previews merge the player's
 * current loadout with the previewed template to build a 3D model and a stats panel.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

public partial class SubMenu : UIElement
{
	public delegate void OnBtnClicked(string btnName, params object[] objs);

    /// <summary>
    /// Rebuilds the clan panel from scratch on each call. The view, its buttons, both member and
    /// request lists and the flag state are cleared before anything is added, so repeated calls do
    /// not stack rows or buttons.
    /// </summary>
    public void refreshClanInfo()
    {
        mItemView.visible = true;
        mItemView.listVisible = true;
        mItemView.slotsVisible = false;
        mItemView.clearList();
        mItemView.clearButtons();
        mClanMemList.clear();
        mClanReqList.clear();
        resetClanflag();

        var clan = DataMgr.gameServer.myPlyData.clan;
        // A zero id, a null member array or a zero count all count as having no clan. This branch
        // also keeps clan.members.Length below from being read on null.
        if (clan.id == 0 || clan.members == null || clan.num == 0)
        {
            mItemView.addData("Clan", "N/A");
            mItemView.setButton1("Create", createClan);
            mItemView.setButton2("Join", joinClan);
        }
        else
        {
            // Only the leader, matched by player id, gets Disband and the add-member button.
            // Everyone else gets Quit in the same first slot.
            if (clan.leader == DataMgr.gameServer.myPlyData.id)
            {
                mItemView.setButton1("Disband", disbandClan);
                mItemView.setButton3("addclanmember", addClanMember);
            }
            else
            {
                mItemView.setButton1("Quit", exitClan);
            }

            mItemView.setButton2("Upgrade", upgradeClan);
            mItemView.addData("Clan", clan.name);
            mItemView.addData("Members", string.Format("{0}/{1}", clan.members.Length, clan.capacity));
            mItemView.addData("Requests", clan.requests == null ? "0" : clan.requests.Length.ToString());
            mItemView.addData("Score", clan.score.ToString());
            mItemView.addData("Win", clan.win.ToString());
            mItemView.addData("Draw", clan.draw.ToString());
            mItemView.addData("Lose", clan.lose.ToString());

            // The detail list follows the selected tab: 0 shows members, 1 requests and 3 history.
            // Tab 2 or any other index shows only the summary rows above.
            if (mIndexPage.index == 0)
            {
                showClanMembers();
            }
            else if (mIndexPage.index == 1)
            {
                showClanRequests();
            }
            else if (mIndexPage.index == 3)
            {
                onShowClanHistory();
            }
        }
    }

    /// <summary>
    /// Tab handler for the clan pages. The index argument is not used because refreshClanInfo reads
    /// mIndexPage.index itself, and nothing happens unless the menu is in clan mode.
    /// </summary>
    private void clanIndexChanged(int index)
    {
        if (mode != Mode.CLAN)
        {
            return;
        }

        refreshClanInfo();
    }

    /// <summary>
    /// Clears only the second chat list pair. clearAllChatMsg also clears the first pair, the chat
    /// target, the stored chater data and the unread count.
    /// </summary>
    public void clearRoomChatMsg()
    {
        mChater2List.clear();
        mChatMsg2List.clear();
    }

    public void clearAllChatMsg()
    {
        mChatTarget = null;

        mChater1List.clear();
        mChatMsg1List.clear();

        mChater2List.clear();
        mChatMsg2List.clear();

        mChaterDatas.Clear();

        mUnreadMsgNum = 0;
    }

	/// <summary>
	/// Confirms a sell popup whose data slots 1, 3, 4 and 5 hold the Saleable, count, M price and S
	/// price. Nothing is sent when the count is not positive or both totals are below per-unit
	/// price times count. For example, mprice 10 with count 3 needs an M price of at least 30,
	/// unless the S price alone reaches sprice times 3.
	/// </summary>
	private void onItemTradeOK(PopFrame.Button btn)
	{
		var saleable = DataMgr.pop.data(1) as Saleable;
		int itemNum = (int)DataMgr.pop.data(3);
		int itemMPrice = (int)DataMgr.pop.data(4);
		int itemSPrice = (int)DataMgr.pop.data(5);

		if (itemNum <= 0 || (itemMPrice < saleable.mprice * itemNum && itemSPrice < saleable.sprice * itemNum))
		{
			return;
		}
		DataMgr.pop.showLoading();
		// Command format is sale;template;count;M price;S price.
		HttpServer.requestHttpsGet("marketsale", string.Format("sale;{0};{1};{2};{3}", saleable.tmpl, itemNum, itemMPrice, itemSPrice));
	}

	/// <summary>
	/// Builds the preview model and info panel. It starts from the player's equipped template ids
	/// and replaces only the slot matching the previewed item's type, so a skin is previewed on the
	/// player's own tank mesh. Types without a slot, such as weapon or combine, leave the loadout
	/// unchanged.
	/// </summary>
	private void showPreviewFrameImpl(int tmpl, int num, float day)
	{
		PropData prop = DataMgr.prop(tmpl);
		PlayerTmpl ply = DataMgr.gameServer.myPlyData.tmpl;
		int mesh = ply.props[0];
		int skin = ply.props[1];
		int lacquer = ply.props[3];
		int decal = ply.props[4];
		int card = ply.props[5];
		int bullet = ply.props[6];
		int gem = ply.props[7];
		int prop1 = ply.props[8];
		int prop2 = ply.props[9];

		if (prop.type.Equals("mesh"))
		{
			mesh = tmpl;
		}
		else if (prop.type.Equals("skin"))
		{
			skin = tmpl;
		}
		else if (prop.type.Equals("lacquer"))
		{
			lacquer = tmpl;
		}
		else if (prop.type.Equals("decal"))
		{
			decal = tmpl;
		}
		else if (prop.type.Equals("card"))
		{
			card = tmpl;
		}
		else if (prop.type.Equals("bullet"))
		{
			bullet = tmpl;
		}
		else if (prop.type.Equals("gem"))
		{
			gem = tmpl;
		}
		else if (prop.type.Equals("prop"))
		{
			// A prop fills the first prop slot when that slot is empty (-1); otherwise it replaces
			// the second.
			if (prop1 == -1)
			{
				prop1 = tmpl;
			}
			else
			{
				prop2 = tmpl;
			}
		}
		else if (prop.type.Equals("none"))
		{
			// Items of type none get no model and no panel.
			return;
		}

		// Assets are found by template id in the resource path. For example, mesh 3 loads
		// chars/tank_3 together with chars/tankuv_body_3 and chars/tankuv_track_3.
		GameObject prefab = Resources.Load("chars/tank_" + mesh) as GameObject;
		var meshTex = Resources.Load("chars/tankuv_body_" + mesh) as Texture2D;
		var trackTex = Resources.Load("chars/tankuv_track_" + mesh) as Texture2D;
		var skinTex = Resources.Load("patterns/pattern_" + skin) as Texture2D;
		var decalTex = Resources.Load("decals/decal_" + decal) as Texture2D;

		var item = UnityEngine.Object.Instantiate(prefab.transform, Vector3.zero, Quaternion.identity);
		item.name = "body";
		item.localPosition = prefab.transform.localPosition;
		item.localRotation = prefab.transform.localRotation;
        var animPlayer = item.gameObject.AddComponent<TankAnimPlayer>();
        animPlayer.setMoveSpeed(-3f);

		// Child renderers are styled by object name: track or wheel parts get the track texture,
		// and decal parts get the decal texture. Every other part gets the body texture, the skin
		// pattern and the lacquer colour, and each renderer also gets a disabled ShaderEffect.
		foreach (var meshRender in item.GetComponentsInChildren<MeshRenderer>())
		{
            var effect = meshRender.gameObject.AddComponent<ShaderEffect>();
			effect.enabled = false;
			if (meshRender.gameObject.name.Contains("track") || meshRender.gameObject.name.Contains("wheel"))
			{
				meshRender.material.shader = DataMgr.charMainShader;
				meshRender.material.SetColor("_Color", Color.white);
				meshRender.material.SetTexture("_MainTex", trackTex);
			}
			else if (meshRender.gameObject.name.Contains("decal"))
			{
				meshRender.material.mainTexture = decalTex;
				meshRender.material.color = Color.white;
				// When no decal texture is found, the decal part is hidden instead of drawn
				// untextured.
				meshRender.enabled = (decalTex != null);
			}
			else
			{
				meshRender.material.shader = DataMgr.charMainShader;
				meshRender.material.SetTexture("_MainTex", meshTex);
				meshRender.material.SetTexture("_PatternTex", skinTex);
				meshRender.material.SetColor("_Color", DataMgr.lacquerColor(lacquer));
			}
		}

		// The five slot icons show the resulting loadout. A template with no prop data gives an
		// empty slot with level 0.
		var propCard = DataMgr.prop(card);
		var propBullet = DataMgr.prop(bullet);
		var propGem = DataMgr.prop(gem);
		var prop1d = DataMgr.prop(prop1);
		var prop2d = DataMgr.prop(prop2);
		mItemView.setSlotTexture(0, propCard == null ? null : propCard.icon2, propCard == null ? 0 : propCard.level);
		mItemView.setSlotTexture(1, propBullet == null ? null : propBullet.icon2, propBullet == null ? 0 : propBullet.level);
		mItemView.setSlotTexture(2, propGem == null ? null : propGem.icon2, propGem == null ? 0 : propGem.level);
		mItemView.setSlotTexture(3, prop1d == null ? null : prop1d.icon2, prop1d == null ? 0 : prop1d.level);
		mItemView.setSlotTexture(4, prop2d == null ? null : prop2d.icon2, prop2d == null ? 0 : prop2d.level);

		mShopList.mouseDisabled = true;
		mItemView.visible = true;
		mItemView.childRotateable = true;
		mItemView.addChild(item);

		mItemView.addData("Name", prop.localName);
		if (prop.type.StartsWith("weapon"))
		{
			mItemView.addData("Lifetime", Utility.timeToString(day));
			var weapon = DataMgr.weapon(tmpl);
			mItemView.addData("Damage", weapon.damage.ToString());
			mItemView.addData("Firerate", weapon.firerate.ToString());
			// Gun speed is shown as the reciprocal of speedrate, so 0.5 gives 2.00. The mesh
			// branch below multiplies by 4 instead.
			mItemView.addData("GunSpeed", (1f / weapon.speedrate).ToString("f2"));
			mItemView.addData("Maxbullet", weapon.maxbullet.ToString());
			mItemView.addData("Accurately", weapon.accurately.ToString());
		}
		else if (prop.type.StartsWith("grenade"))
		{
			mItemView.addData("Lifetime", Utility.timeToString(day));
			var weapon = DataMgr.weapon(tmpl);
			int aura = tmpl == 5005 ? 11 : weapon.aura;
			mItemView.addData("Effect", aura > 0 ? DataMgr.aura(aura).name : "N/A");
			mItemView.addData("Damage", weapon.damage.ToString());
			mItemView.addData("Firerate", weapon.firerate.ToString());
			mItemView.addData("GunSpeed", (1f / weapon.speedrate).ToString("f2"));
			mItemView.addData("Range", weapon.attackrange.ToString("f0"));
		}
		else if (prop.type.Equals("mesh"))
		{
			mItemView.addData("Lifetime", Utility.timeToString(day));
			// A mesh reads its stats from the weapon record whose id is its prop template plus
			// 2000.
			var weapon = DataMgr.weapon(prop.tmpl + 2000);
			mItemView.addData("Damage", weapon.damage.ToString());
			mItemView.addData("Firerate", string.Format("{0}{1}", weapon.firerate, DataMgr.localString("secstring")));
			mItemView.addData("GunSpeed", (weapon.speedrate * 4f).ToString("f2"));
		}
		else if (prop.type.Equals("gem"))
		{
			var gemdata = DataMgr.gem(tmpl);
			mItemView.addData("Count", Utility.numToString(num));
			mItemView.addData("level", Utility.numToStars(gemdata.level));
			if (gemdata.hp > 0)
			{
				mItemView.addData("hp", string.Format("+{0}", gemdata.hp));
			}
			if (gemdata.armor > 0)
			{
				mItemView.addData("armor", string.Format("+{0}", gemdata.armor));
			}
			if (gemdata.damage > 0)
			{
				mItemView.addData("damage", string.Format("+{0}", gemdata.damage));
			}
		}
		else if (prop.type.Equals("card"))
		{
			var cardData = DataMgr.card(tmpl);
			mItemView.setDetail(Utility.buildCardDetails(prop, cardData));
		}
		else if (prop.type.Equals("bullet"))
		{
			var bulletData = DataMgr.bullet(tmpl);
			mItemView.setDetail(Utility.buildBulletDetails(prop, bulletData));
		}
		else if (prop.type.Equals("combine"))
		{
			var combine = DataMgr.combine(tmpl);
			mItemView.setDetail(Utility.buildCombineDetails(prop, combine));
		}
		else if (prop.type.Equals("material"))
		{
			mItemView.addData("Count", Utility.numToString(num));
		}
		else if (prop.type.Equals("vip"))
		{
			mItemView.setDetail(Utility.buildVIPCardDetails(prop));
		}
	}

	/// <summary>
	/// Switches the menu into market mode with two tabs and requests the list. Its tab handler,
	/// refreshMarketList, receives the tab index as its page filter.
	/// </summary>
	public void showMarketList()
	{
		mode = Mode.MARKET;
		mItemView.visible = false;
		mItemView.clearBottomButtons();
		mIndexPage.resize(2);
		mIndexPage.rect = Rector.rect(mIndexPage.rect, mShopList.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
		mIndexPage.setPage(0, "Market");
		mIndexPage.setPage(1, "History");
		mIndexPage.indexChanged = refreshMarketList;
		mIndexPage.visible = true;
		DataMgr.pop.showLoading();
		HttpServer.requestHttpsGet("marketlist");
	}

	/// <summary>
	/// Button1 of the preview is priced with the S price and sends sbuy, and the M-priced Button2
	/// sends mbuy. userData holds the listing id set in onMarketPreviewClicked.
	/// </summary>
	private void onMarketMoneyBuy(ItemView view)
	{
		DataMgr.pop.showLoading();
		HttpServer.requestHttpsGet("marketbuy", string.Format("sbuy;{0}", view.userData));
		this.mItemView.visible = false;
		this.mItemView.onClose(this.mItemView);
	}

	private void onMarketMiBuy(ItemView view)
	{
		DataMgr.pop.showLoading();
		HttpServer.requestHttpsGet("marketbuy", string.Format("mbuy;{0}", view.userData));
		this.mItemView.visible = false;
		this.mItemView.onClose(this.mItemView);
	}

	/// <summary>
	/// Opens the buy preview for a market row. The sibling cells by column are 0 template, 1 count,
	/// 3 S price and 4 M price, and the clicked cell holds the listing id.
	/// </summary>
	private void onMarketPreviewClicked(GridView.Grid g)
	{
		GridView.Grid gPropTmpl = g.parent.grids[0];
		GridView.Grid gPropNum = g.parent.grids[1];
		GridView.Grid gSale = g.parent.grids[3];
		GridView.Grid gBuy = g.parent.grids[4];
		int itemTmpl = gPropTmpl.data.iValue;
		int itemNum = gPropNum.data.iValue;
		// refreshMarketList stores a negative price as DataMgr.maxInt. It is turned back into -1
		// here, and a -1 price gets no buy button.
		int itemPriceS = gSale.data.iValue >= DataMgr.maxInt ? -1 : gSale.data.iValue;
		int itemPriceM = gBuy.data.iValue >= DataMgr.maxInt ? -1 : gBuy.data.iValue;
		// -1 days is passed as the lifetime shown for weapon, grenade and mesh items.
		float itemDay = -1;
		mItemView.reset();
		mItemView.userData = g.data.iValue.ToString();
		mItemView.setLayout(Rector.rect(0, -15f * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Center));
		mItemView.setItem(showCamera, showObject);

		if (itemPriceS >= 0)
		{
			mItemView.setButton1(itemPriceS + "[G]", this.onMarketMoneyBuy);
		}
		if (itemPriceM >= 0)
		{
			mItemView.setButton2(itemPriceM + "[M]", this.onMarketMiBuy);
		}

		showPreviewFrameImpl(itemTmpl, itemNum, itemDay);
	}

	/// <summary>
	/// Withdraws one of the player's own listings with unsale;listing id;template;count, taking
	/// template and count from columns 0 and 1.
	/// </summary>
	private void onMarketCancelClicked(GridView.Grid g)
	{
		GridView.Grid gTmpl = g.parent.grids[0];
		GridView.Grid gNum = g.parent.grids[1];
		DataMgr.pop.showLoading();
		HttpServer.requestHttpsGet("marketsale", string.Format("unsale;{0};{1};{2}", g.data.iValue, gTmpl.data.iValue, gNum.data.iValue));
	}

	/// <summary>
	/// Rebuilds the market table from DataMgr.marketlist. pindex 0 keeps only rows without a buyer
	/// (open listings) and 1 keeps only rows with a buyer (history); any other value keeps all
	/// rows.
	/// </summary>
	public void refreshMarketList(int pindex = 0)
	{
		this.mShopList.clear();
		int maxSaleDay = int.Parse(DataMgr.serverConfig.stringValue("maxSaleDay"));
		// Parsed with invariant culture so a '.' decimal separator reads the same under any device
		// locale.
		float feeRateForBuy = float.Parse(DataMgr.serverConfig.stringValue("marketmfactor"), CultureInfo.InvariantCulture);
		float feeRateForSale = float.Parse(DataMgr.serverConfig.stringValue("marketsfactor"), CultureInfo.InvariantCulture);
		if (DataMgr.marketlist == null)
		{
			return;
		}
		foreach (Hashtable tbl in DataMgr.marketlist.Values)
		{
			int rowId = tbl.intValue("id");
			int tbl_tmpl = tbl.intValue("tmpl");
			int tbl_n = tbl.intValue("num");
			int price_m = tbl.intValue("mprice");
			int price_s = tbl.intValue("sprice");
			int saler = tbl.intValue("saler");
			int buyer = tbl.intValue("buyer");

			if (pindex == 0 && buyer != 0)
			{
				continue;
			}

			if (pindex == 1 && buyer == 0)
			{
				continue;
			}

			bool msold = tbl.boolValue("msold");
			bool ssold = tbl.boolValue("ssold");
			string saler_name = tbl.stringValue("name0");

			PropData prop = DataMgr.prop(tbl_tmpl);

			// The click handlers and the sort depend on this column order: 0 icon with template, 1
			// count, 2 placeholder, 3 S price, 4 M price, 5 status or action.
			int n = 0;
			GridView.Corner corner;
			var row = this.mShopList.addRow();
			setPropIconGrid(this.mShopList, row, n++, prop, new GridView.Data(tbl_tmpl));
			this.mShopList.setGrid(row, n++, Utility.numToString(tbl_n), new GridView.Data(tbl_n));
			this.mShopList.setGrid(row, n++, "N/A", new GridView.Data(0));
			this.mShopList.setGrid(row, n++, Utility.moneyToString(price_s), new GridView.Data(price_s < 0 ? DataMgr.maxInt : price_s));
			this.mShopList.setGrid(row, n++, Utility.moneyToString(price_m), new GridView.Data(price_m < 0 ? DataMgr.maxInt : price_m));

			if (buyer > 0)
			{
				long timeValue1 = tbl.longValue("time1");
				if (buyer == DataMgr.gameServer.myPlyData.id)
				{
					this.mShopList.setGrid(row, n++, "Bought", new GridView.Data(timeValue1));
				}
				else
				{
					this.mShopList.setGrid(row, n++, "Sold", new GridView.Data(timeValue1));
				}
			}
			else
			{
				long timeValue0 = tbl.longValue("time0");
				corner = new GridView.Corner();
				// Time left is maxSaleDay days minus the time since time0, which is read as
				// DateTime binary data. For example, a 3-day limit with a listing 1 day old shows
				// 2 days.
				corner.text = Utility.timeToString((TimeSpan.FromDays(maxSaleDay)) - (DateTime.UtcNow - DateTime.FromBinary(timeValue0)));
				corner.style.normal.textColor = Color.red;
				corner.style.normal.background = DataMgr.blackBack;
				corner.style.fontSize = Rector.fontSize(12);
				corner.style.alignment = TextAnchor.MiddleLeft;
				row.grids[0].corner_rt = corner;
				// Own listings offer Unsale and other listings offer Buy; both cells carry the
				// listing id.
				if (saler == DataMgr.gameServer.myPlyData.id)
				{
					this.mShopList.setGrid(row, n++, "Unsale", onMarketCancelClicked, new GridView.Data(rowId));
				}
				else
				{
					this.mShopList.setGrid(row, n++, "Buy", onMarketPreviewClicked, new GridView.Data(rowId));
				}
			}

			corner = new GridView.Corner();
			corner.text = saler_name;
			corner.style.normal.textColor = Color.white;
			corner.style.fontSize = Rector.fontSize(12);
			corner.style.alignment = TextAnchor.MiddleLeft;
			row.grids[0].corner_lb = corner;

			if (buyer > 0)
			{
				var gNum = row.grids[1];
				var gSale = row.grids[3];
				var gBuy = row.grids[4];

				// History is coloured from the viewer's side. The buyer sees +count and -price for
				// each paid currency, and the seller sees -count and +price minus the fee.
				if (DataMgr.gameServer.myPlyData.id == buyer)
				{
					gNum.col = Color.green;
					gNum.text = tbl_n > 0 ? string.Format("+{0}", tbl_n) : gNum.text;
					if (ssold)
					{
						gSale.col = Color.red;
						gSale.text = price_s > 0 ? string.Format("-{0}", price_s) : gSale.text;
					}
					if (msold)
					{
						gBuy.col = Color.red;
						gBuy.text = price_m > 0 ? string.Format("-{0}", price_m) : gBuy.text;
					}
				}

				if (DataMgr.gameServer.myPlyData.id == saler)
				{
					gNum.col = Color.red;
					gNum.text = tbl_n > 0 ? string.Format("-{0}", tbl_n) : gNum.text;
					if (ssold)
					{
						gSale.col = Color.green;
						// The fee is truncated before it is subtracted, so price 1000 with factor
						// 0.05 shows +950. The S column uses marketsfactor and the M column uses
						// marketmfactor.
						gSale.text = price_s > 0 ? string.Format("+{0}", price_s - (int)(price_s * feeRateForSale)) : gSale.text;
					}
					if (msold)
					{
						gBuy.col = Color.green;
						gBuy.text = price_m > 0 ? string.Format("+{0}", price_m - (int)(price_m * feeRateForBuy)) : gBuy.text;
					}
				}
			}
		}
		// Sorts by column 5, the status or action cell.
		this.mShopList.setSortIndex(5, true);
	}
}
