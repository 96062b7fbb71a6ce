/*
 * Draws parts of a submenu with Unity's immediate-mode GUI and builds 3D previews inside
 * mItemView. The room header, unread-chat badge and bottom bar read the local player's data from
 * DataMgr.gameServer each frame and write into shared DataMgr styles. The show methods load a tank
 * prefab and textures from Resources by template id, fill in materials according to child object
 * names, and set five slot icons from the local player's template props 5 to 9. For flag editing,
 * resetClanflag decodes the clan's stored flag into template ids, colors and list indices, then
 * applyFlagChanges either sets shader inputs or composites the pixels on a worker thread. The
 * texture path passes its data through the pix, pixShape, pixStyle, pixSigil, width, height and
 * sigilOffset fields, and posts the final upload back to the main thread loop.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Threading;

public partial class SubMenu : UIElement
{
	/// <summary>
	/// Boss-mode rooms make the two clan titles clickable so the player can switch sides; other
	/// modes show them as plain labels. The host gets map arrows and a start button, and other
	/// players get a ready toggle.
	/// </summary>
	private void drawRoomFirstUI()
	{
		DataMgr.labelStyle.fontSize = Rector.fontSize(20);
		DataMgr.labelStyle.normal.textColor = Color.white;

		Room room = DataMgr.gameServer.myPlyData.room;

		if (room.mode == Room.Mode.boss)
		{
			if (GUI.Button(mClan1List.titleRect, mClan1TitleStr, DataMgr.btnStyle))
            {
                changeToBoss();
            }

			if (GUI.Button(mClan2List.titleRect, mClan2TitleStr, DataMgr.btnStyle))
            {
                changeToStriker();
            }
		}
		else
		{
			Utility.priceLabel(mClan1List.titleRect, mClan1TitleStr, DataMgr.labelStyle);
			Utility.priceLabel(mClan2List.titleRect, mClan2TitleStr, DataMgr.labelStyle);
		}

		GUI.Box(mRoomMenuRect, string.Empty);

		DataMgr.labelStyle.fontSize = Rector.fontSize(40);
		DataMgr.labelStyle.normal.textColor = Color.red;

		Utility.outlineLabel(mRoomMenuVSRect, "VS", DataMgr.labelStyle, Color.yellow);

		// The color goes back to white after the red VS so the map and buttons below are not drawn
		// red.
		DataMgr.labelStyle.normal.textColor = Color.white;

		MapDesc mapDesc = DataMgr.map(room.map);

		GUI.DrawTexture(mRoomMenuMapRect, mapDesc.image128);



		if (room.host != DataMgr.gameServer.myPlyData.id)
		{
			// Both captions call the same clanRoomReady(null), and the text reflects this player's
			// current ready flag in room.plys.
			if (room.plys[DataMgr.gameServer.myPlyData.id].ready)
			{
				if (GUI.Button(mRoomStartRect, DataMgr.localString("I'm not ready"), DataMgr.btnStyle))
					clanRoomReady(null);
			}
			else
			{
				if (GUI.Button(mRoomStartRect, DataMgr.localString("I'm ready"), DataMgr.btnStyle))
					clanRoomReady(null);
			}
		}
		else
		{
            DataMgr.btnStyle.font = DataMgr.sysFont;

			// The map image is also drawn as a button in label style, so clicking the picture
			// moves forward one map just like ">".
			if (GUI.Button(mRoomMenuMapNextRect, ">", DataMgr.btnStyle) || GUI.Button(mRoomMenuMapRect, string.Empty, DataMgr.labelStyle))
			{
				changeRoomMap(1);
			}

			if (GUI.Button(mRoomMenuMapPrevRect, "<", DataMgr.btnStyle))
			{
				changeRoomMap(-1);
			}

			DataMgr.btnStyle.font = DataMgr.sysFont;
			// While the game can't start, the caption is drawn as a gray Label, not a Button, so
			// it takes no clicks. GUI.color is reset to white so later controls are not tinted.
			if (!mCanStartGame)
			{
				GUI.color = Color.gray;	
				GUI.Label(mRoomStartRect, DataMgr.localString("Game Start"), DataMgr.btnStyle);
				GUI.color = Color.white;
			}
			else
			{
				if (GUI.Button(mRoomStartRect, DataMgr.localString("Game Start"), DataMgr.btnStyle))
				{
					// Starting the game is left to whatever listens on onBtnClicked, keyed by this
					// string.
					onBtnClicked.Invoke("ClanRoom_StartGame");
				}
			}
		}
	}

	private void drawNumbers()
	{
		// The badge appears only for a positive count, and resetLabelStyle undoes the font size
		// change on the shared style.
		if (mUnreadMsgNum > 0)
		{
			GUI.color = Color.red;
			GUI.DrawTexture(mChatNumRect, mNumBTex);
			GUI.color = Color.white;

			DataMgr.labelStyle.fontSize = Rector.fontSize(20);
			GUI.Label(mChatNumRect, mUnreadMsgNum.ToString(), DataMgr.labelStyle);
            DataMgr.resetLabelStyle();
		}
	}

	private void drawBottombar()
	{
		mPlyNameStyle.fontSize = Rector.fontSize(24);

		// The rank icon is looked up again on every draw, so a level change shows up at once.
		mRankTex = DataMgr.rankIcon(DataMgr.gameServer.myPlyData.level);

		string name = DataMgr.gameServer.myPlyData.name;
		string money = DataMgr.gameServer.myPlyData.money.ToString();
		string mi = DataMgr.gameServer.myPlyData.mi.ToString();

		GUI.DrawTexture(mFlagRect, mFlagTex, ScaleMode.ScaleToFit);
		GUI.DrawTexture(mRankRect, mRankTex);

		Utility.outlineLabel(mNameRect, name, mPlyNameStyle);

		// vip -1 shows the GM icon and 1 to 3 show the VIP icons. Any other value, such as 0,
		// draws no icon.
		if (DataMgr.gameServer.myPlyData.vip == -1)
		{
			GUI.DrawTexture(mVIPRect, DataMgr.gmIcon, ScaleMode.ScaleToFit);
		}
		else if (DataMgr.gameServer.myPlyData.vip == 1)
		{
			GUI.DrawTexture(mVIPRect, DataMgr.vip1Icon, ScaleMode.ScaleToFit);
		}
		else if (DataMgr.gameServer.myPlyData.vip == 2)
		{
			GUI.DrawTexture(mVIPRect, DataMgr.vip2Icon, ScaleMode.ScaleToFit);
		}
		else if (DataMgr.gameServer.myPlyData.vip == 3)
		{
			GUI.DrawTexture(mVIPRect, DataMgr.vip3Icon, ScaleMode.ScaleToFit);
		}

		GUI.DrawTexture(mMoneyIconRect, DataMgr.moneyIcon, ScaleMode.ScaleToFit);
		GUI.Label(mMoneyRect, money, mPlyNameStyle);
		GUI.DrawTexture(mMiIconRect, DataMgr.miIcon, ScaleMode.ScaleToFit);
		GUI.Label(mMiRect, mi, mPlyNameStyle);

		// Color.Lerp clamps t to 0..1, so a ratio of 0.25 gives a mostly green icon, and a ping at
		// or above worstPing gives full red.
		GUI.color = Color.Lerp(Color.green, Color.red, DataMgr.gameServer.ping/DataMgr.worstPing);

		GUI.DrawTexture(mPingIconRect, DataMgr.pingIcon, ScaleMode.ScaleToFit);
		GUI.color = Color.white;
		// "f0" rounds to a whole number, for example 47.6 becomes "48".
		GUI.Label(mPingNumRect, DataMgr.gameServer.ping.ToString("f0"), mPlyNameStyle);

	}

	/// <summary>
	/// Only the 3D content is reset with reset3Ds, so the current layout stays. Mouse input on both
	/// top-10 lists is switched off while the viewer is open. In tmpls, index 0 is the mesh, 1 the
	/// skin, 3 the lacquer and 4 the decal. The slot icons come from the local player's template,
	/// not from tmpls.
	/// </summary>
	public void showClanMemberDetails(int plyID, int[] tmpls)
	{
		mItemView.reset3Ds();
		mItemView.setItem(showCamera, showObject);
		mItemView.visible = true;
		mItemView.slotsVisible = true;
		mPlyTop10List.mouseDisabled = true;
		mClanTop10List.mouseDisabled = true;

		int meshID = tmpls[0];
		int skinID = tmpls[1];
		int lacquerID = tmpls[3];
		int decalID = tmpls[4];

		// Paths are the folder prefix plus the id, for example meshID 3 gives "chars/tank_3".
		GameObject body = Resources.Load("chars/tank_" + meshID) as GameObject;
		Texture2D bodyTexture = Resources.Load("chars/tankuv_body_" + meshID) as Texture2D;
		Texture2D trackTexture = Resources.Load("chars/tankuv_track_" + meshID) as Texture2D;
		Texture2D patternTexture = Resources.Load("patterns/pattern_" + skinID) as Texture2D;
		Texture2D decalTexture = Resources.Load("decals/decal_" + decalID) as Texture2D;

		// Spawned at the origin, then given the prefab's own local pose.
		Transform t = UnityEngine.Object.Instantiate(body.transform, Vector3.zero, Quaternion.identity);
		t.name = "body";
		t.localPosition = body.transform.localPosition;
		t.localRotation = body.transform.localRotation;

		TankAnimPlayer tankAnim = t.gameObject.AddComponent<TankAnimPlayer>();
		tankAnim.setMoveSpeed(-3f);

		// Renderers are sorted by child name, and the order matters: "decal" is checked first,
		// then "track" or "wheel", and everything else gets the body shader with body, pattern and
		// lacquer color. A decal renderer is hidden when no decal texture was loaded. Reading
		// mr.material gives each renderer its own material instance.
		foreach (MeshRenderer mr in t.GetComponentsInChildren<MeshRenderer>())
		{
			if (mr.gameObject.name.Contains("decal"))
			{
				mr.material.mainTexture = decalTexture;
				mr.material.color = Color.white;
				mr.enabled = decalTexture != null;
			}
			else if (mr.gameObject.name.Contains("track") || mr.gameObject.name.Contains("wheel"))
			{
				mr.material.mainTexture = trackTexture;
			}
			else
			{
				mr.material.shader = DataMgr.charMainShader;
				mr.material.SetTexture("_MainTex", bodyTexture);
				mr.material.SetTexture("_PatternTex", patternTexture);
				mr.material.SetColor("_Color", DataMgr.lacquerColor(lacquerID));
			}
		}

		mItemView.addChild(t);
		PlayerNetData pnd = DataMgr.gameServer.myPlyData;

		PropData p1 = DataMgr.prop(pnd.tmpl.props[5]);
		PropData p2 = DataMgr.prop(pnd.tmpl.props[6]);
		PropData p3 = DataMgr.prop(pnd.tmpl.props[7]);
		PropData p4 = DataMgr.prop(pnd.tmpl.props[8]);
		PropData p5 = DataMgr.prop(pnd.tmpl.props[9]);
		// An empty or unknown prop gives a slot with no icon and level 0.
		mItemView.setSlotTexture(0, p1 == null ? null : p1.icon2, p1 == null ? 0 : p1.level);
		mItemView.setSlotTexture(1, p2 == null ? null : p2.icon2, p2 == null ? 0 : p2.level);
		mItemView.setSlotTexture(2, p3 == null ? null : p3.icon2, p3 == null ? 0 : p3.level);
		mItemView.setSlotTexture(3, p4 == null ? null : p4.icon2, p4 == null ? 0 : p4.level);
		mItemView.setSlotTexture(4, p5 == null ? null : p5.icon2, p5 == null ? 0 : p5.level);
	}

	/// <summary>
	/// Does the same build as showClanMemberDetails, but after a full reset. The view is placed at
	/// screen center, half the screen wide and 66% tall, and the side list is hidden.
	/// </summary>
	public void showCharacter(int plyID, int[] tmpls)
	{
		mItemView.reset();
		mItemView.setLayout(Rector.rect(0f, -15.0f * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Center));
		mItemView.setItem(showCamera, showObject);
		mItemView.visible = true;
		mItemView.listVisible = false;
		mPlyTop10List.mouseDisabled = true;
		mClanTop10List.mouseDisabled = true;

		int meshID = tmpls[0];
		int skinID = tmpls[1];
		int lacquerID = tmpls[3];
		int decalID = tmpls[4];

		GameObject body = Resources.Load("chars/tank_" + meshID) as GameObject;
		Texture2D bodyTexture = Resources.Load("chars/tankuv_body_" + meshID) as Texture2D;
		Texture2D trackTexture = Resources.Load("chars/tankuv_track_" + meshID) as Texture2D;
		Texture2D patternTexture = Resources.Load("patterns/pattern_" + skinID) as Texture2D;
		Texture2D decalTexture = Resources.Load("decals/decal_" + decalID) as Texture2D;

		Transform t = UnityEngine.Object.Instantiate(body.transform, Vector3.zero, Quaternion.identity);
		t.name = "body";
		t.localPosition = body.transform.localPosition;
		t.localRotation = body.transform.localRotation;

		TankAnimPlayer tankAnim = t.gameObject.AddComponent<TankAnimPlayer>();
		tankAnim.setMoveSpeed(-3f);

		foreach (MeshRenderer mr in t.GetComponentsInChildren<MeshRenderer>())
		{
			if (mr.gameObject.name.Contains("decal"))
			{
				mr.material.mainTexture = decalTexture;
				mr.material.color = Color.white;
				mr.enabled = decalTexture != null;
			}
			else if (mr.gameObject.name.Contains("track") || mr.gameObject.name.Contains("wheel"))
			{
				mr.material.mainTexture = trackTexture;
			}
			else
			{
				mr.material.shader = DataMgr.charMainShader;
				mr.material.SetTexture("_MainTex", bodyTexture);
				mr.material.SetTexture("_PatternTex", patternTexture);
				mr.material.SetColor("_Color", DataMgr.lacquerColor(lacquerID));
			}
		}

		mItemView.addChild(t);
		PlayerNetData pnd = DataMgr.gameServer.myPlyData;

		PropData p1 = DataMgr.prop(pnd.tmpl.props[5]);
		PropData p2 = DataMgr.prop(pnd.tmpl.props[6]);
		PropData p3 = DataMgr.prop(pnd.tmpl.props[7]);
		PropData p4 = DataMgr.prop(pnd.tmpl.props[8]);
		PropData p5 = DataMgr.prop(pnd.tmpl.props[9]);
		mItemView.setSlotTexture(0, p1 == null ? null : p1.icon2, p1 == null ? 0 : p1.level);
		mItemView.setSlotTexture(1, p2 == null ? null : p2.icon2, p2 == null ? 0 : p2.level);
		mItemView.setSlotTexture(2, p3 == null ? null : p3.icon2, p3 == null ? 0 : p3.level);
		mItemView.setSlotTexture(3, p4 == null ? null : p4.icon2, p4 == null ? 0 : p4.level);
		mItemView.setSlotTexture(4, p5 == null ? null : p5.icon2, p5 == null ? 0 : p5.level);
	}

	/// <summary>
	/// Shows the local player's own tank, keeping its template ids in the mShow fields, in a
	/// left-aligned view the user can rotate. Below it come data rows for props and bag capacity,
	/// plus bag buttons.
	/// </summary>
	public void showCurCharacter()
	{
		mItemView.reset();
		mItemView.setLayout(Rector.rect(0f, -15.0f * Rector.yscale, Screen.width * 0.5f, Screen.height * 0.66f, GUIAlign.Left));
		mItemView.setItem(showCamera, showObject);
		mItemView.childRotateable = true;

		mShowMeshID = DataMgr.gameServer.myPlyData.tmpl.props[0];
		mShowSkinID = DataMgr.gameServer.myPlyData.tmpl.props[1];
		mShowLacquerID = DataMgr.gameServer.myPlyData.tmpl.props[3];
		mShowDecalID = DataMgr.gameServer.myPlyData.tmpl.props[4];

		GameObject body = Resources.Load("chars/tank_" + mShowMeshID) as GameObject;
		Texture2D bodyTexture = Resources.Load("chars/tankuv_body_" + mShowMeshID) as Texture2D;
		Texture2D trackTexture = Resources.Load("chars/tankuv_track_" + mShowMeshID) as Texture2D;
		Texture2D patternTexture = Resources.Load("patterns/pattern_" + mShowSkinID) as Texture2D;
		Texture2D decalTexture = Resources.Load("decals/decal_" + mShowDecalID) as Texture2D;

		Transform t = UnityEngine.Object.Instantiate(body.transform, Vector3.zero, Quaternion.identity);
		t.name = "body";
		t.localPosition = body.transform.localPosition;
		t.localRotation = body.transform.localRotation;

		TankAnimPlayer tankAnim = t.gameObject.AddComponent<TankAnimPlayer>();
		tankAnim.setMoveSpeed(-3f);

		foreach (MeshRenderer mr in t.GetComponentsInChildren<MeshRenderer>())
		{
			if (mr.gameObject.name.Contains("decal"))
			{
				mr.material.mainTexture = decalTexture;
				mr.material.color = Color.white;
				mr.enabled = decalTexture != null;
			}
			else if (mr.gameObject.name.Contains("track") || mr.gameObject.name.Contains("wheel"))
			{
				mr.material.mainTexture = trackTexture;
			}
			else
			{
				mr.material.shader = DataMgr.charMainShader;
				mr.material.SetTexture("_MainTex", bodyTexture);
				mr.material.SetTexture("_PatternTex", patternTexture);
				mr.material.SetColor("_Color", DataMgr.lacquerColor(mShowLacquerID));
			}
		}

		PlayerNetData pnd = DataMgr.gameServer.myPlyData;

		PropData p1 = DataMgr.prop(pnd.tmpl.props[5]);
		PropData p2 = DataMgr.prop(pnd.tmpl.props[6]);
		PropData p3 = DataMgr.prop(pnd.tmpl.props[7]);
		PropData p4 = DataMgr.prop(pnd.tmpl.props[8]);
		PropData p5 = DataMgr.prop(pnd.tmpl.props[9]);
		mItemView.setSlotTexture(0, p1 == null ? null : p1.icon2, p1 == null ? 0 : p1.level);
		mItemView.setSlotTexture(1, p2 == null ? null : p2.icon2, p2 == null ? 0 : p2.level);
		mItemView.setSlotTexture(2, p3 == null ? null : p3.icon2, p3 == null ? 0 : p3.level);
		mItemView.setSlotTexture(3, p4 == null ? null : p4.icon2, p4 == null ? 0 : p4.level);
		mItemView.setSlotTexture(4, p5 == null ? null : p5.icon2, p5 == null ? 0 : p5.level);

		PropData[] props = DataMgr.propDatas();
		mItemView.visible = true;
		mItemView.addChild(t);
		mItemView.addData(props[0].type, props[0].localName);

		// Shows used slots over capacity, for example 12 slots with a capacity of 40 gives
		// "12/40".
		mItemView.addData("bagcapacity", string.Format("{0}/{1}", DataMgr.gameServer.slots.Count, pnd.bagCapacity));

		if (props[0] != null)
			mItemView.addData(props[0].type, props[0].localName);

		if (props[1] != null)
			mItemView.addData(props[1].type, props[1].localName);

		if (props[3] != null)
			mItemView.addData(props[3].type, props[3].localName);

		if (props[4] != null)
			mItemView.addData(props[4].type, props[4].localName);

		if (props[5] != null)
			mItemView.addData(props[5].type, props[5].localName);

		if (props[6] != null)
			mItemView.addData(props[6].type, props[6].localName);

		if (props[7] != null)
			mItemView.addData(props[7].type, props[7].localName);

		// A locked bag offers "unlock". An unlocked bag without bagPass offers "lock". An unlocked
		// bag with bagPass gets no second button from this call.
		mItemView.setButton1("Upgrade", upgradeBag);
		if (pnd.bagLocked)
			mItemView.setButton2("unlock", unlockbag);
		else if(!pnd.bagPass)
			mItemView.setButton2("lock", unlockbag);
	}

	/// <summary>
	/// Page 0 opens items with Bag/VIP tabs, page 1 opens clan with four tabs, and page 2 sets mode
	/// 6 with the friend list. Other indices change nothing. The tab strip is anchored to
	/// mClanMemList's rect.
	/// </summary>
	private void itemViewPageChanged(int index)
	{
		Debug.Log("[itemViewPageChanged] : " + index);
		if (index == 0)
		{
			mode = Mode.ITEMS;

			mIndexPage.resize(2);
			mIndexPage.rect = Rector.rect(mIndexPage.rect, mClanMemList.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
			mIndexPage.setPage(0, "Bag");
			mIndexPage.setPage(1, "VIP");
			// Clears the handler so tab clicks in item mode do not reach clanIndexChanged, which
			// may be left over from clan mode.
			mIndexPage.indexChanged = null;
			mIndexPage.visible = true;

			refreshItemList();
			showCurCharacter();
		}
		else if (index == 1)
		{
			mode = Mode.CLAN;

			mIndexPage.resize(4);
			mIndexPage.rect = Rector.rect(mIndexPage.rect, mClanMemList.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
			mIndexPage.setPage(0, "Members");
			mIndexPage.setPage(1, "Requests");
			mIndexPage.setPage(2, "Flags");
			mIndexPage.setPage(3, "History");
			mIndexPage.indexChanged = clanIndexChanged;
			mIndexPage.visible = true;

			refreshClanInfo();
		}
		else if (index == 2)
		{
			mode = 6;
			showCurCharacter();
			showFriendList();
		}
	}

	/// <summary>
	/// Uses the shader path when the GPU supports flag3DShader, and otherwise bakes the flag into
	/// DataMgr.clanFlagTex on the CPU.
	/// </summary>
	private void applyFlagChanges()
	{
		if (DataMgr.flag3DShader.isSupported)
		{
			applyFlagChangesByMaterial();
		}
		else
		{
			applyFlagChangesByTexture();
		}
	}

	/// <summary>
	/// A template id of 1 means the layer is absent. With style 1, the style slot reuses the shape
	/// texture and color. With sigil 1, the sigil slot falls back to style, or to shape if style is
	/// also 1. For example, sigil 1 with style 4 sets SigilTex to styleTex and SigilCol to
	/// StyleCol.
	/// </summary>
	private void applyFlagChangesByMaterial()
	{
		FlagSigil sigil = DataMgr.FlagSigils[mCurFlagSigilIndex];
		FlagStyle style = DataMgr.FlagStyles[mCurFlagStyleIndex];
		FlagShape shape = DataMgr.FlagShapes[mCurFlagShapeIndex];
		// A texture already cached on the entry is used first, and Resources is the fallback.
		Texture2D shapeTex = shape.tex == null ? Resources.Load("flags2/flag_shape_" + shape.tmpl) as Texture2D : shape.tex;
		Texture2D styleTex = style.tex == null ? Resources.Load("flags2/flag_style_" + style.tmpl) as Texture2D : style.tex;
		Texture2D sigilTex = sigil.tex == null ? Resources.Load("flags2/flag_sigil_" + sigil.tmpl) as Texture2D : sigil.tex;

		Color ShapeCol = mFlagShapeColor;
		Color SigilCol = mFlagSigilColor;
		Color StyleCol = mFlagStyleColor;

		// Needs mItemView.child to be the flag mesh that resetClanflag sets up.
		MeshRenderer mr = mItemView.child.GetComponentInChildren<MeshRenderer>();

		mr.material.shader = DataMgr.flag3DShader;
		mr.material.SetTexture("ShapeTex", shapeTex);
		mr.material.SetTexture("StyleTex", style.tmpl == 1 ? shapeTex : styleTex);
		mr.material.SetTexture("SigilTex", sigil.tmpl != 1 ? sigilTex : (style.tmpl != 1 ? styleTex : shapeTex));
		mr.material.SetColor("ShapeCol", ShapeCol);
		mr.material.SetColor("StyleCol", style.tmpl != 1 ? StyleCol : ShapeCol);
		mr.material.SetColor("SigilCol", sigil.tmpl != 1 ? SigilCol : (style.tmpl != 1 ? StyleCol : ShapeCol));
	}

	/// <summary>
	/// Shows a loading popup and reads every pixel array here, because Unity texture APIs must run
	/// on the main thread. Only the plain arrays and sizes are handed to the worker thread.
	/// </summary>
	private void applyFlagChangesByTexture()
	{
		DataMgr.pop.showLoading();

		FlagSigil sigil = DataMgr.FlagSigils[mCurFlagSigilIndex];
		FlagStyle style = DataMgr.FlagStyles[mCurFlagStyleIndex];
		FlagShape shape = DataMgr.FlagShapes[mCurFlagShapeIndex];
		Texture2D shapeTex = shape.tex == null ? Resources.Load("flags2/flag_shape_" + shape.tmpl) as Texture2D : shape.tex;
		Texture2D styleTex = style.tex == null ? Resources.Load("flags2/flag_style_" + style.tmpl) as Texture2D : style.tex;
		Texture2D sigilTex = sigil.tex == null ? Resources.Load("flags2/flag_sigil_" + sigil.tmpl) as Texture2D : sigil.tex;
		Texture2D clanFlagTex = DataMgr.clanFlagTex;

		pixShape = shapeTex.GetPixels32();
		pixStyle = styleTex.GetPixels32();
		pixSigil = sigilTex.GetPixels32();
		pix = clanFlagTex.GetPixels32();

		// The number of rows the shape sits above the bottom of the flag texture, for example 128
		// - 64 = 64.
		sigilOffset = clanFlagTex.height - shapeTex.height;
		width = clanFlagTex.width;
		height = clanFlagTex.height;

		new Thread(rebuildClanFlagTextureImpl).Start();
	}

	/// <summary>
	/// Runs on the main thread through mainThreadLoop. It uploads the composited pixels, switches
	/// to the simple shader that shows the baked texture, and closes the popup opened in
	/// applyFlagChangesByTexture.
	/// </summary>
	private void rebuildClanFlagTextureEnd()
	{
		Texture2D clanFlagTex = DataMgr.clanFlagTex;
		clanFlagTex.SetPixels32(pix);
		clanFlagTex.Apply();

		MeshRenderer mr = mItemView.child.GetComponentInChildren<MeshRenderer>();
		mr.material.shader = DataMgr.flag3DShaderSimple;
		mr.material.mainTexture = clanFlagTex;
		DataMgr.pop.hide();
	}

	/// <summary>
	/// Runs on a worker thread and reads only fields set before the thread started, plus the
	/// current indices and colors. The index uses height as the row length, which matches the
	/// row-major order of GetPixels32 when the texture is square.
	/// </summary>
	private void rebuildClanFlagTextureImpl()
	{
		FlagSigil sigil = DataMgr.FlagSigils[mCurFlagSigilIndex];
		FlagStyle style = DataMgr.FlagStyles[mCurFlagStyleIndex];
		Color shapeColor = mFlagShapeColor;
		Color sigilColor = mFlagSigilColor;
		Color styleColor = mFlagStyleColor;

		for (int j = 0; j < width; j++)
		{
			for (int i = 0; i < height; i++)
			{
				int index = j + i * height;
				// Moves down sigilOffset rows into the source images. For example, with height
				// 128, offset 64, i = 70 and j = 5: index 5 + 70*128 = 8965 and the source index
				// is 8965 - 8192 = 773, which is row 6, column 5.
				int sigilOffsetIndex = index - sigilOffset * height;

				// Rows below the offset, and pixels outside the shape's alpha, become clear.
				// Inside the shape, an opaque sigil wins, then an opaque style, then the plain
				// shape color. Template 1 layers are skipped, as in the material path.
				if (i >= sigilOffset && pixShape[sigilOffsetIndex].a > 0)
				{
					if (pixSigil[sigilOffsetIndex].a > 0 && sigil.tmpl > 1)
					{
						pix[index] = pixSigil[sigilOffsetIndex] * sigilColor;
					}
					else if (pixStyle[sigilOffsetIndex].a > 0 && style.tmpl > 1)
					{
						pix[index] = pixStyle[sigilOffsetIndex] * styleColor;
					}
					else
					{
						pix[index] = shapeColor;
					}
				}
				else
				{
					pix[index] = Color.clear;
				}
			}
		}

		// Hands the finished pixels back, since SetPixels32 and Apply must run on the main thread.
		DataMgr.gameServer.mainThreadLoop.post(new Job(rebuildClanFlagTextureEnd));
	}

	/// <summary>
	/// A clan id of 0 means there is no clan, so the flag is treated as 0 and the defaults are
	/// used. The old template ids and colors are saved so a redraw happens only when something
	/// changed.
	/// </summary>
	private void resetClanflag()
	{
		Clan myClan = DataMgr.gameServer.myPlyData.clan;
		long remoteFlag = (myClan.id == 0 ? 0L : myClan.flag);
		int oldShape = mFlagShapeTmpl;
		int oldStyle = mFlagStyleTmpl;
		int oldSigil = mFlagSigilTmpl;
		Color oldSigilC = mFlagSigilColor;
		Color oldShapeC = mFlagShapeColor;
		Color oldStyleC = mFlagStyleColor;

		mCurFlagSigilIndex = 0;
		mCurFlagShapeIndex = 0;
		mCurFlagStyleIndex = 0;

		mFlagShapeTmpl = 0;
		mFlagSigilTmpl = 0;
		mFlagStyleTmpl = 0;

		mFlagSigilColor = Color.red;
		mFlagShapeColor = Color.white;
		mFlagStyleColor = Color.white;

		// A positive stored flag is decoded into three template ids and three colors, and each
		// list is searched for the entry whose tmpl matches. Otherwise the indices point at the
		// tmpl 1 entries, the templates stay 0, and the colors stay red for the sigil and white
		// for the rest.
		if (remoteFlag > 0)
		{
			Utility.flagFromInt64(remoteFlag, out mFlagShapeTmpl, out mFlagSigilTmpl, out mFlagStyleTmpl, out mFlagShapeColor,
				out mFlagSigilColor, out mFlagStyleColor);


			mCurFlagShapeIndex = 0;
			while (mCurFlagShapeIndex < DataMgr.FlagShapes.Count)
			{
				if (DataMgr.FlagShapes[mCurFlagShapeIndex].tmpl == mFlagShapeTmpl)
					break;

				mCurFlagShapeIndex++;
			}

			mCurFlagSigilIndex = 0;
			while (mCurFlagSigilIndex < DataMgr.FlagSigils.Count)
			{
				if (DataMgr.FlagSigils[mCurFlagSigilIndex].tmpl == mFlagSigilTmpl)
					break;

				mCurFlagSigilIndex++;
			}

			mCurFlagStyleIndex = 0;
			while (mCurFlagStyleIndex < DataMgr.FlagStyles.Count)
			{
				if (DataMgr.FlagStyles[mCurFlagStyleIndex].tmpl == mFlagStyleTmpl)
					break;

				mCurFlagStyleIndex++;
			}
		}
		else
		{
			mCurFlagShapeIndex = 0;
			while (mCurFlagShapeIndex < DataMgr.FlagShapes.Count)
			{
				if (DataMgr.FlagShapes[mCurFlagShapeIndex].tmpl == 1)
					break;

				mCurFlagShapeIndex++;
			}

			mCurFlagSigilIndex = 0;
			while (mCurFlagSigilIndex < DataMgr.FlagSigils.Count)
			{
				if (DataMgr.FlagSigils[mCurFlagSigilIndex].tmpl == 1)
					break;

				mCurFlagSigilIndex++;
			}

			mCurFlagStyleIndex = 0;
			while (mCurFlagStyleIndex < DataMgr.FlagStyles.Count)
			{
				if (DataMgr.FlagStyles[mCurFlagStyleIndex].tmpl == 1)
					break;

				mCurFlagStyleIndex++;
			}
		}

		// If the viewer does not already hold the flag mesh, its 3D content is replaced with the
		// flag prop, scaled by 2 and moved to y -1. It is named "flag3d" so later calls recognise
		// it, and the flag is always applied. Otherwise the flag is rebuilt only when a template
		// or color differs from its value before the reset, which avoids starting a needless
		// worker thread on the texture path.
		if (!mItemView.child.name.Equals("flag3d"))
		{
			GameObject flag3d = UnityEngine.Object.Instantiate(Resources.Load("props/prop_8_mesh") as GameObject, Vector3.zero, Quaternion.identity);
			mItemView.reset3Ds();
			mItemView.addChild(flag3d.transform);
			flag3d.transform.localPosition = new Vector3(0f, -1f, 0f);
			flag3d.transform.localScale = new Vector3(2f, 2f, 2f);
			flag3d.transform.name = "flag3d";
			applyFlagChanges();
		}
		else
		{
			if (oldShape != mFlagShapeTmpl || oldStyle != mFlagStyleTmpl || oldSigil != mFlagSigilTmpl ||
				oldSigilC != mFlagSigilColor || oldShapeC != mFlagShapeColor || oldStyleC != mFlagStyleColor)
			{
				applyFlagChanges();
			}
		}
	}

}
