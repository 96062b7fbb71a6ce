/*
 * Runs the clan page of the social menu: an immediate-mode flag editor, the member, request and
 * history grids, and the bank purchase lists. The grid builders fill GridViews from
 * DataMgr.gameServer.myPlyData or DataMgr tables. showClanFlags runs on every GUI pass; it
 * rewrites editor fields (current indices, colors, changed flags) and calls applyFlagChanges when
 * they change. Server work goes through HttpServer.requestHttpsGet. refreshClanMems patches rows
 * that showClanMembers registered in mClanMems by member id, so the member list must be built
 * before a refresh can change anything.
 */
using System;
using System.Collections;

using VoxelSpace;

using UnityEngine;

public partial class SubMenu : UIElement
{
    /// <summary>
    /// Runs once per IMGUI pass. It lays out three columns of the same shape inside
    /// mClanMemList.rect: shape on the left, sigil in the centre, style on the right. Each column
    /// has a cycling button, price and VIP badges, and red, green and blue sliders. Below them come
    /// the total price line and the Reset, Random, Save and optional Apply buttons. All state lives
    /// in fields, so each pass re-reads and rewrites it.
    /// </summary>
    public void showClanFlags()
    {
        Rect btn_rect;

        GUI.color = DataMgr.darkGrayAlpha;
        GUI.Box(mClanMemList.rect, string.Empty, DataMgr.boxStyle);
        GUI.color = Color.white;

        Rect shape_rect = Rector.scaleRect(10, 0, 128, 128, mClanMemList.rect, GUIAlign.LeftTop);

        FlagShape shape = DataMgr.FlagShapes[mCurFlagShapeIndex];
        // Textures load on first display and are cached on the shared FlagShape entry, so later
        // passes skip Resources.Load. If nothing loads, or the asset is not a Texture2D, tex stays
        // null and the load is tried again on the next pass.
        if (shape.tex == null)
        {
            shape.tex = Resources.Load(string.Format("flags2/flag_shape_{0}", shape.tmpl)) as Texture2D;
        }

        Rect rect;
        Rect tex_rect = Rector.scaleRect(0, 0, 128, 96, shape_rect, GUIAlign.Center);
        // Each click moves to the next shape and wraps around: with 5 shapes, index 4 becomes 5
        // and then 0. Setting mFlagEditorTexChanged lets the check near the end of this method
        // apply the change in the same pass.
        if (GUI.Button(shape_rect, string.Empty, DataMgr.btnStyle))
        {
            mCurFlagShapeIndex++;
            if (mCurFlagShapeIndex >= DataMgr.FlagShapes.Count)
                mCurFlagShapeIndex = 0;
            mFlagEditorTexChanged = true;
        }

        // labelStyle is a shared DataMgr style. It is changed here and in each price branch, and
        // resetLabelStyle at the end of the method restores it.
        DataMgr.labelStyle.alignment = TextAnchor.MiddleRight;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);

        btn_rect = Rector.scaleRect(0, 0, 128, 20, shape_rect, GUIAlign.RightBottom);
        Rect btn_icon_rect = Rector.scaleRect(0, 0, 16, 16, btn_rect, GUIAlign.Right);
        Rect btn_label_rect = Rector.scaleRect(0, 0, 16, 16, btn_icon_rect, GUIAlign.Right, GUIAlign.Left);

        // The badge shows when the entry's template differs from the saved mFlagShapeTmpl, and
        // also for templates 0 and 1. mprice takes priority over sprice, and an entry with neither
        // price shows Free only when its template is above 1.
        if (shape.tmpl <= 1 || shape.tmpl != mFlagShapeTmpl)
        {
            if (shape.mprice > 0)
            {
                DataMgr.labelStyle.normal.textColor = Color.yellow;
                GUI.DrawTexture(btn_icon_rect, DataMgr.miIcon);
                Utility.outlineLabel(btn_label_rect, shape.mprice.ToString(), DataMgr.labelStyle);
            }
            else if (shape.sprice > 0)
            {
                DataMgr.labelStyle.normal.textColor = Color.white;
                GUI.DrawTexture(btn_icon_rect, DataMgr.moneyIcon);
                Utility.outlineLabel(btn_label_rect, shape.sprice.ToString(), DataMgr.labelStyle);
            }
            else if (shape.tmpl > 1)
            {
                DataMgr.labelStyle.normal.textColor = Color.green;
                Utility.outlineLabel(btn_rect, DataMgr.localString("Free"), DataMgr.labelStyle);
            }
        }

        // VIP values 1 to 3 pick an icon; any other value draws no badge.
        Rect vip_icon_rect = Rector.scaleRect(0, 0, 32, 32, shape_rect, GUIAlign.RightTop);
        if (shape.vip == 1)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip1Icon, ScaleMode.ScaleToFit);
        }
        else if (shape.vip == 2)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip2Icon, ScaleMode.ScaleToFit);
        }
        else if (shape.vip == 3)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip3Icon, ScaleMode.ScaleToFit);
        }

        // The sliders edit a copy of the stored color, and comparing the copy with mFlagShapeColor
        // afterwards shows whether a slider moved this pass. Only r, g and b are editable, so
        // alpha keeps its stored value.
        Color col = mFlagShapeColor;

        // Each slider rect is derived from the previous one, chaining the three bars beneath the
        // button.
        rect = Rector.scaleRect(0f, 10, 128, 40, shape_rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.red * 0.9f;
        col.r = GUI.HorizontalSlider(rect, col.r, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        rect = Rector.scaleRect(0, 10, 128, 40, rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.green * 0.9f;
        col.g = GUI.HorizontalSlider(rect, col.g, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        rect = Rector.scaleRect(0, 10, 128, 40, rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.blue * 0.9f;
        col.b = GUI.HorizontalSlider(rect, col.b, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        GUI.backgroundColor = Color.white;
        // The preview is drawn after the sliders so it uses this pass's color. GUI.color tints all
        // later IMGUI drawing, which is why it is set back to white straight after.
        GUI.color = col;
        GUI.DrawTexture(tex_rect, shape.tex, ScaleMode.StretchToFill);
        GUI.color = Color.white;

        if (col != mFlagShapeColor)
        {
            mFlagShapeColor = col;
            mFlagEditorColChanged = true;
        }

        // Same layout and rules as the shape column, placed at the top centre of the list rect and
        // tracked by mCurFlagSigilIndex, mFlagSigilTmpl and mFlagSigilColor.
        Rect sigil_rect = Rector.scaleRect(0, 0, 128, 128, mClanMemList.rect, GUIAlign.Top);

        FlagSigil sigil = DataMgr.FlagSigils[mCurFlagSigilIndex];
        if (sigil.tex == null)
        {
            sigil.tex = Resources.Load(string.Format("flags2/flag_sigil_{0}", sigil.tmpl)) as Texture2D;
        }

        tex_rect = Rector.scaleRect(0, 0, 128, 96, sigil_rect, GUIAlign.Center);
        if (GUI.Button(sigil_rect, string.Empty, DataMgr.btnStyle))
        {
            mCurFlagSigilIndex++;
            if (mCurFlagSigilIndex >= DataMgr.FlagSigils.Count)
                mCurFlagSigilIndex = 0;
            mFlagEditorTexChanged = true;
        }

        btn_rect = Rector.scaleRect(0, 0, 128, 20, sigil_rect, GUIAlign.RightBottom);
        btn_icon_rect = Rector.scaleRect(0, 0, 16, 16, btn_rect, GUIAlign.Right);
        btn_label_rect = Rector.scaleRect(0, 0, 16, 16, btn_icon_rect, GUIAlign.Right, GUIAlign.Left);

        if (sigil.tmpl <= 1 || sigil.tmpl != mFlagSigilTmpl)
        {
            if (sigil.mprice > 0)
            {
                DataMgr.labelStyle.normal.textColor = Color.yellow;
                GUI.DrawTexture(btn_icon_rect, DataMgr.miIcon);
                Utility.outlineLabel(btn_label_rect, sigil.mprice.ToString(), DataMgr.labelStyle);
            }
            else if (sigil.sprice > 0)
            {
                DataMgr.labelStyle.normal.textColor = Color.white;
                GUI.DrawTexture(btn_icon_rect, DataMgr.moneyIcon);
                Utility.outlineLabel(btn_label_rect, sigil.sprice.ToString(), DataMgr.labelStyle);
            }
            else if (sigil.tmpl > 1)
            {
                DataMgr.labelStyle.normal.textColor = Color.green;
                Utility.outlineLabel(btn_rect, DataMgr.localString("Free"), DataMgr.labelStyle);
            }
        }

        vip_icon_rect = Rector.scaleRect(0, 0, 32, 32, sigil_rect, GUIAlign.RightTop);
        if (sigil.vip == 1)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip1Icon, ScaleMode.ScaleToFit);
        }
        else if (sigil.vip == 2)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip2Icon, ScaleMode.ScaleToFit);
        }
        else if (sigil.vip == 3)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip3Icon, ScaleMode.ScaleToFit);
        }

        col = mFlagSigilColor;

        rect = Rector.scaleRect(0f, 10, 128, 40, sigil_rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.red * 0.9f;
        col.r = GUI.HorizontalSlider(rect, col.r, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        rect = Rector.scaleRect(0, 10, 128, 40, rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.green * 0.9f;
        col.g = GUI.HorizontalSlider(rect, col.g, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        rect = Rector.scaleRect(0, 10, 128, 40, rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.blue * 0.9f;
        col.b = GUI.HorizontalSlider(rect, col.b, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        GUI.backgroundColor = Color.white;
        GUI.color = col;
        GUI.DrawTexture(tex_rect, sigil.tex, ScaleMode.StretchToFill);
        GUI.color = Color.white;

        if (col != mFlagSigilColor)
        {
            mFlagSigilColor = col;
            mFlagEditorColChanged = true;
        }

        // The third column is right-aligned; its -10 offset mirrors the shape column's 10.
        Rect style_rect = Rector.scaleRect(-10, 0, 128, 128, mClanMemList.rect, GUIAlign.RightTop);

        FlagStyle style = DataMgr.FlagStyles[mCurFlagStyleIndex];
        if (style.tex == null)
        {
            style.tex = Resources.Load(string.Format("flags2/flag_style_{0}", style.tmpl)) as Texture2D;
        }

        tex_rect = Rector.scaleRect(0, 0, 128, 96, style_rect, GUIAlign.Center);
        if (GUI.Button(style_rect, string.Empty, DataMgr.btnStyle))
        {
            mCurFlagStyleIndex++;
            if (mCurFlagStyleIndex >= DataMgr.FlagStyles.Count)
                mCurFlagStyleIndex = 0;
            mFlagEditorTexChanged = true;
        }


        btn_rect = Rector.scaleRect(0, 0, 128, 20, style_rect, GUIAlign.RightBottom);
        btn_icon_rect = Rector.scaleRect(0, 0, 16, 16, btn_rect, GUIAlign.Right);
        btn_label_rect = Rector.scaleRect(0, 0, 16, 16, btn_icon_rect, GUIAlign.Right, GUIAlign.Left);

        if (style.tmpl <= 1 || style.tmpl != mFlagStyleTmpl)
        {
            if (style.mprice > 0)
            {
                DataMgr.labelStyle.normal.textColor = Color.yellow;
                GUI.DrawTexture(btn_icon_rect, DataMgr.miIcon);
                Utility.outlineLabel(btn_label_rect, style.mprice.ToString(), DataMgr.labelStyle);
            }
            else if (style.sprice > 0)
            {
                DataMgr.labelStyle.normal.textColor = Color.white;
                GUI.DrawTexture(btn_icon_rect, DataMgr.moneyIcon);
                Utility.outlineLabel(btn_label_rect, style.sprice.ToString(), DataMgr.labelStyle);
            }
            else if (style.tmpl > 1)
            {
                DataMgr.labelStyle.normal.textColor = Color.green;
                Utility.outlineLabel(btn_rect, DataMgr.localString("Free"), DataMgr.labelStyle);
            }
        }

        vip_icon_rect = Rector.scaleRect(0, 0, 32, 32, style_rect, GUIAlign.RightTop);
        if (style.vip == 1)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip1Icon, ScaleMode.ScaleToFit);
        }
        else if (style.vip == 2)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip2Icon, ScaleMode.ScaleToFit);
        }
        else if (style.vip == 3)
        {
            GUI.DrawTexture(vip_icon_rect, DataMgr.vip3Icon, ScaleMode.ScaleToFit);
        }

        col = mFlagStyleColor;

        rect = Rector.scaleRect(0, 10, 128, 40, style_rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.red * 0.9f;
        col.r = GUI.HorizontalSlider(rect, col.r, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        rect = Rector.scaleRect(0, 10, 128, 40, rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.green * 0.9f;
        col.g = GUI.HorizontalSlider(rect, col.g, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        rect = Rector.scaleRect(0, 10, 128, 40, rect, GUIAlign.Top, GUIAlign.Bottom);
        GUI.backgroundColor = Color.blue * 0.9f;
        col.b = GUI.HorizontalSlider(rect, col.b, 0f, 1f, DataMgr.colSliderBarStyle, DataMgr.colSliderBtnStyle);

        GUI.backgroundColor = Color.white;
        GUI.color = col;
        GUI.DrawTexture(tex_rect, style.tex, ScaleMode.StretchToFill);
        GUI.color = Color.white;

        if (col != mFlagStyleColor)
        {
            mFlagStyleColor = col;
            mFlagEditorColChanged = true;
        }

        // Texture changes apply at once. Color changes apply here only when
        // mFlagEditorColAutoApply is set; otherwise they wait for the Apply button below. Both
        // flags are cleared before applyFlagChanges so the next pass does not apply again.
        if (mFlagEditorTexChanged || (mFlagEditorColChanged && mFlagEditorColAutoApply))
        {
            mFlagEditorTexChanged = false;
            mFlagEditorColChanged = false;
            applyFlagChanges();
        }

        Rect button_rect = Rector.scaleRect(5, -10, 100, 64, mClanMemList.rect, GUIAlign.LeftBottom);
        if (GUI.Button(button_rect, DataMgr.localString("Reset"), DataMgr.smallbtnStyle))
        {
            resetClanflag();
        }

        // The total-cost line is placed against the Reset button's rect.
        Rect price_rect = Rector.scaleRect(0, -5, 256, 30, button_rect, GUIAlign.LeftBottom, GUIAlign.LeftTop);
        DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;
        DataMgr.labelStyle.normal.textColor = Color.yellow;
        DataMgr.labelStyle.fontSize = Rector.fontSize(30);

        // Only components that differ from the saved flag and whose VIP level exceeds the player's
        // count toward the total. Example: a new shape with mprice 50 and vip 2 adds 50 for a VIP1
        // player, but nothing for VIP2 or higher, even though its badge above still reads 50.
        int mprice, sprice;
        mprice = 0;
        sprice = 0;

        if (shape.tmpl != mFlagShapeTmpl && shape.vip > DataMgr.gameServer.myPlyData.vip)
        {
            mprice += shape.mprice;
            sprice += shape.sprice;
        }

        if (sigil.tmpl != mFlagSigilTmpl && sigil.vip > DataMgr.gameServer.myPlyData.vip)
        {
            mprice += sigil.mprice;
            sprice += sigil.sprice;
        }

        if (style.tmpl != mFlagStyleTmpl && style.vip > DataMgr.gameServer.myPlyData.vip)
        {
            mprice += style.mprice;
            sprice += style.sprice;
        }

        string label;
        // With VIP2, mprice 50 and sprice 200 the text is "VIP2 : 50[M]200[G]". A non-VIP player
        // with no cost sees only the localized Free.
        label = (DataMgr.gameServer.myPlyData.vip > 0) ? string.Format("VIP{0} : ", DataMgr.gameServer.myPlyData.vip) : string.Empty;
        if (mprice > 0 && sprice > 0)
        {
            label = string.Format("{2}{0}[M]{1}[G]", mprice, sprice, label);
        }
        else if (mprice > 0)
        {
            label = string.Format("{1}{0}[M]", mprice, label);
        }
        else if (sprice > 0)
        {
            label = string.Format("{1}{0}[G]", sprice, label);
        }
        else
        {
            label = string.Format("{1}{0}", DataMgr.localString("Free"), label);
        }

        Utility.priceLabel(price_rect, label, DataMgr.labelStyle);

        // Each later button is placed to the right of the previous one with a gap of 5, so Random,
        // Save and Apply form a row.
        button_rect = Rector.scaleRect(5, 0, 100, 64, button_rect, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(button_rect, DataMgr.localString("Random"), DataMgr.smallbtnStyle))
        {
            // The int overload of Random.Range excludes its maximum, so each index lands in 0 to
            // Count-1; the float overload used for colors can return 1.
            mCurFlagShapeIndex = UnityEngine.Random.Range(0, DataMgr.FlagShapes.Count);
            mCurFlagSigilIndex = UnityEngine.Random.Range(0, DataMgr.FlagSigils.Count);
            mCurFlagStyleIndex = UnityEngine.Random.Range(0, DataMgr.FlagStyles.Count);

            mFlagShapeColor.r = UnityEngine.Random.Range(0f, 1f);
            mFlagShapeColor.g = UnityEngine.Random.Range(0f, 1f);
            mFlagShapeColor.b = UnityEngine.Random.Range(0f, 1f);

            mFlagSigilColor.r = UnityEngine.Random.Range(0f, 1f);
            mFlagSigilColor.g = UnityEngine.Random.Range(0f, 1f);
            mFlagSigilColor.b = UnityEngine.Random.Range(0f, 1f);

            // The style color is a darker copy of the shape color. Multiplying a Color also scales
            // alpha, for example (1, 0.5, 0.2, 1) becomes (0.85, 0.425, 0.17, 0.85), so alpha is
            // set back to 1.
            mFlagStyleColor = mFlagShapeColor * 0.85f;
            mFlagStyleColor.a = 1f;

            // This calls applyFlagChanges directly, bypassing the changed flags, so the result
            // shows even when color auto-apply is off.
            applyFlagChanges();
        }

        button_rect = Rector.scaleRect(5, 0, 100, 64, button_rect, GUIAlign.Left, GUIAlign.Right);
        if (GUI.Button(button_rect, DataMgr.localString("Save"), DataMgr.smallbtnStyle))
        {
            // Saving needs a clan (id 0 means none) and a memRank of at least 2. Anyone else gets
            // an OK popup with the localized reason.
            if (DataMgr.gameServer.myPlyData.clan.id == 0)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("notinaclan");
            }
            else if (DataMgr.gameServer.myPlyData.clanMember.memRank < 2)
            {
                DataMgr.pop.showOK();
                DataMgr.pop.contentText = DataMgr.localString("onlyleadercan");
            }
            else
            {
                long packedFlag;
                // Packs the three template ids and the three colors into one long. onApplyFlagOK
                // later compares this value directly with clan.flag.
                packedFlag = Utility.flagToInt64(DataMgr.FlagShapes[mCurFlagShapeIndex].tmpl,
                    DataMgr.FlagSigils[mCurFlagSigilIndex].tmpl,
                    DataMgr.FlagStyles[mCurFlagStyleIndex].tmpl,
                    mFlagShapeColor,
                    mFlagSigilColor,
                    mFlagStyleColor);

                // The popup receives this pass's totals and the packed value, with onApplyFlagOK
                // as its callback.
                DataMgr.pop.showApplyClanFlag(onApplyFlagOK, 
                    mprice, 
                    sprice,
                    packedFlag);
            }
        }

        // Apply appears only while a color change is pending and auto-apply is off. It clears the
        // same flags as the automatic path.
        if (!mFlagEditorColAutoApply && mFlagEditorColChanged)
        {
            button_rect = Rector.scaleRect(5, 0, 100, 64, button_rect, GUIAlign.Left, GUIAlign.Right);
            if (GUI.Button(button_rect, DataMgr.localString("Apply"), DataMgr.smallbtnStyle))
            {
                mFlagEditorTexChanged = false;
                mFlagEditorColChanged = false;
                applyFlagChanges();
            }
        }

        DataMgr.resetLabelStyle();
    }

    /// <summary>
    /// Reads the packed flag back from the popup's first data slot; the (long) unboxing cast throws
    /// unless that slot holds a boxed long. If the flag is unchanged the popup just closes.
    /// Otherwise the value is sent with the clanflag request and a loading popup replaces the
    /// dialog.
    /// </summary>
    void onApplyFlagOK(PopFrame.Button btn)
    {
        long packedFlag = (long)DataMgr.pop.data(0);
        if (DataMgr.gameServer.myPlyData.clan.flag == packedFlag)
        {
            DataMgr.pop.hide();
        }
        else
        {
            HttpServer.requestHttpsGet("clanflag", packedFlag.ToString());
            DataMgr.pop.showLoading();
        }
    }
    /// <summary>
    /// Polls the member list only while the clan page is open, and only on frames divisible by 100,
    /// which is about every 1.7 seconds at 60 frames per second.
    /// </summary>
    private void updateClanMembers()
    {
        if (mode != (int)SocialPages.Clan) return;
        if ((Time.frameCount % 100) != 0) return;

        HttpServer.requestHttpsGet("clanmems");
    }

    /// <summary>
    /// Updates the status columns of rows created by showClanMembers, matched by member id; people
    /// without a registered row are skipped. Column 0 is the name grid, column 1 the status, column
    /// 2 the rank and column 3 the Join slot.
    /// </summary>
    public void refreshClanMems()
    {
        foreach (Hashtable person in DataMgr.gameServer.myPlyData.clanmems.Values)
        {
            int id = person.intValue("id");

            GridView.Row row;
            if (mClanMems.TryGetValue(id, out row))
            {
                int index = 0;

                GridView.Corner corner;

                // An offline member loses any server corner left by an earlier online refresh, and
                // the status returns to the dimmed Offline.
                if (person.boolValue("online") == false)
                {
                    row.grids[index++].corner_lt = null;

                    GridView.Grid grid;
                    grid = mClanMemList.setGrid(row, index++, "Offline", new GridView.Data(-2));
                    grid.col = DataMgr.halfWhiteSolid;
                    grid.corner_lt = null;
                }
                else
                {
                    int room = person.intValue("room");
                    // roomMode indexes roomValidModes, so it must be a valid index into that table.
                    int roomMode = person.intValue("mode");
                    string server = person.stringValue("server");

                    // The server name goes in the top-left corner of the name grid.
                    corner = new GridView.Corner();
                    corner.text = server;
                    corner.style.normal.textColor = Color.cyan;
                    corner.style.alignment = TextAnchor.MiddleLeft;
                    corner.style.fontSize = Rector.fontSize(12);
                    row.grids[index++].corner_lt = corner;

                    // For a member in a room, the status grid shows the room number with the
                    // localized mode name as its corner.
                    if (room > 0)
                    {
                        GridView.Corner modeCorner = new GridView.Corner();
                        modeCorner.text = DataMgr.localString("mapmode_" + DataMgr.roomValidModes[roomMode]);
                        modeCorner.style.normal.textColor = Color.cyan;
                        modeCorner.style.alignment = TextAnchor.MiddleLeft;
                        modeCorner.style.fontSize = Rector.fontSize(12);

                        GridView.Grid grid;
                        grid = mClanMemList.setGrid(row, index++, DataMgr.localString("Room") + room, new GridView.Data(roomMode));
                        grid.col = Color.white;
                        grid.corner_lt = modeCorner;
                        // This extra increment skips column 2, the rank grid, so Join lands in
                        // column 3, the empty column that showClanMembers reserved.
                        index++;

                        mClanMemList.setGrid(row, index++, "Join", onJoinFriend, new GridView.Data(id));
                    }
                    else
                    {
                        GridView.Grid grid;
                        // An online member outside any room shows plain Online; its grid data is
                        // -1, while offline uses -2.
                        grid = mClanMemList.setGrid(row, index++, "Online", new GridView.Data(-1));
                        grid.col = Color.white;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the member list from scratch. The id-to-row map and the grid are both cleared
    /// first, so refreshClanMems only sees current members. Nothing is listed without a clan, a
    /// member array and a nonzero count.
    /// </summary>
    public void showClanMembers()
    {
        mClanMems.Clear();
        mClanMemList.clear();

        Clan clan = DataMgr.gameServer.myPlyData.clan;

        if (clan.id == 0 || clan.members == null || clan.num == 0) return;

        foreach (ClanMember member in clan.members)
        {
            int index = 0;

            GridView.Row row = mClanMemList.addRow();
            // Registers the row by id for refreshClanMems. If an id repeats, the map keeps only
            // the last row.
            mClanMems[member.id] = row;

            GridView.Corner corner;
            corner = new GridView.Corner();
            corner.text = string.Format("LV.{0}", member.level);
            corner.style.normal.textColor = Color.yellow;
            corner.style.alignment = TextAnchor.MiddleLeft;
            corner.style.fontSize = Rector.fontSize(12);
            mClanMemList.setGrid(row, index++, member.name, new GridView.Data(member.name)).corner_rb = corner;

            // Every member starts as Offline until a refresh overwrites column 1.
            mClanMemList.setGrid(row, index++, "Offline", new GridView.Data(-2)).col = DataMgr.halfWhiteSolid;
            // The rank text is a key built from the rank number, for example memRank 2 gives
            // "clanpost2".
            mClanMemList.setGrid(row, index++, "clanpost" + member.memRank, new GridView.Data(member.memRank));
            // Empty placeholder that refreshClanMems fills with Join for members in a room.
            mClanMemList.setGrid(row, index++, string.Empty, new GridView.Data(string.Empty));

            // The player's own row gets no View button, only an empty grid holding the id.
            if (member.id != DataMgr.gameServer.myPlyData.id)
            {
                mClanMemList.setGrid(row, index++, "View", viewClanMember, new GridView.Data(member));
            }
            else
            {
                mClanMemList.setGrid(row, index++, string.Empty, new GridView.Data(member.id));
            }
        }
    }

    /// <summary>
    /// Lists pending requests with name and level. Members with memRank above 0 also get Pass and
    /// Decline buttons; others get empty grids, so every row still has four columns. Only the grid
    /// is cleared, and nothing is listed without a clan or a request array.
    /// </summary>
    public void showClanRequests()
    {
        mClanReqList.clear();

        Clan clan = DataMgr.gameServer.myPlyData.clan;
        ClanMember member = DataMgr.gameServer.myPlyData.clanMember;

        if (clan.id == 0 || clan.requests == null) return;



        foreach (ClanRequest request in clan.requests)
        {
            int index = 0;

            GridView.Row row = mClanReqList.addRow();
            bool canPass = (member.memRank > 0);

            mClanReqList.setGrid(row, index++, request.name, new GridView.Data(request.name));
            mClanReqList.setGrid(row, index++, request.level.ToString(), new GridView.Data(request.level));

            if (canPass)
            {
                mClanReqList.setGrid(row, index++, "Pass", passClanRequest, new GridView.Data(request.id));
            }
            else
            {
                mClanReqList.setGrid(row, index++, string.Empty, new GridView.Data(request.id));
            }

            if (canPass)
            {
                mClanReqList.setGrid(row, index++, "Decline", declineClanRequest, new GridView.Data(request.id));
            }
            else
            {
                mClanReqList.setGrid(row, index++, string.Empty, new GridView.Data(request.id));
            }
        }
    }

    /// <summary>
    /// Appends history rows from DataMgr.clanHistories without clearing the grid; onShowClanHistory
    /// clears it before sending the request. The loading flag is cleared first so the spinner stops
    /// even when there is no data.
    /// </summary>
    public void showClanHistory()
    {
        mClanHisList.loading = false;
        if (DataMgr.clanHistories == null) return;
        if (DataMgr.clanHistories.Count < 1) return;

        Clan myclan = DataMgr.gameServer.myPlyData.clan;

        foreach (Hashtable h in DataMgr.clanHistories.Values)
        {
            int index = 0;
            GridView.Row row = mClanHisList.addRow();

            // If id1 equals our clan id, we were side 1 and every column reads the side-1 fields;
            // otherwise it reads side 2.
            int id1 = h.intValue("id1");

            float time = h.floatValue("time");
            int winner = h.intValue("winner");

            // time counts minutes before now: a time of 90 dates the match 1 hour 30 minutes ago,
            // in local time.
            TimeSpan span = TimeSpan.FromMinutes(time);
            DateTime playedAt = DateTime.Now - span;

            string resultStr = "N/A";
            // A winner of -1 is a draw, 1 or 2 names the winning side, and any other value shows
            // N/A.
            if (winner == -1)
            {
                resultStr = "Draw";
            }
            else if (winner == 1)
            {
                resultStr = (id1 == myclan.id) ? "Win" : "Lose";
            }
            else if (winner == 2)
            {
                resultStr = (id1 == myclan.id) ? "Lose" : "Win";
            }

            int resultTrophy = (id1 == myclan.id) ? h.intValue("s1") : h.intValue("s2");
            int resultScore = (id1 == myclan.id) ? h.intValue("score1") : h.intValue("score2");
            // Zero or positive trophies get an explicit plus, while negative ones already carry a
            // minus. Score 1200 with 15 gives "(1200)+15", and with -8 gives "(1200)-8".
            string scoreStr = (resultTrophy >= 0) ? string.Format("({0})+{1}", resultScore, resultTrophy) : string.Format("({0}){1}", resultScore, resultTrophy);

            // The name column shows the opponent and the opponent's score on two lines.
            string name = (id1 == myclan.id) ? string.Format("{0}\n({1})", h.stringValue("name2"), h.intValue("score2")) : string.Format("{0}\n({1})", h.stringValue("name1"), h.intValue("score1"));
            mClanHisList.setGrid(row, index++, name, new GridView.Data(name));
            // In a custom format string '/' is replaced by the current culture's date separator.
            mClanHisList.setGrid(row, index++, playedAt.ToString("MM/dd/yy HH:mm"), new GridView.Data(time));
            mClanHisList.setGrid(row, index++, resultStr, new GridView.Data(winner));
            mClanHisList.setGrid(row, index++, scoreStr, new GridView.Data(resultScore));
        }
    }

    /// <summary>
    /// Without a clan nothing happens. Otherwise the grid is emptied and shows loading until
    /// showClanHistory fills it.
    /// </summary>
    void onShowClanHistory()
    {
        if (DataMgr.gameServer.myPlyData.clan.id == 0) return;

        mClanHisList.clear();
        mClanHisList.loading = true;

        HttpServer.requestHttpsGet("clanhistory");
    }

    public void onShowBankRecords()
    {
        DataMgr.pop.showPurchases();
    }

    /// <summary>
    /// Page 0 lists only items whose name does not start with "com.". Page 1 lists every item, and
    /// the "com." items become dollar-priced rows handled by onPurchaseMiIconByPaypal. Any other
    /// page leaves the list empty.
    /// </summary>
    private void showBankList(int page)
    {
        mBankList.clear();

        int index;

        if (page == 0)
        {
            foreach (BankItem bi in DataMgr.gameServer.bank)
            {
                index = 0;
                if (bi.name.StartsWith("com.")) continue;
            
                GridView.Row row;
                row = mBankList.addRow();

                mBankList.setGrid(row, index++, bi.name, new GridView.Data(bi.tmpl), GridView.Mode.moneyLabel);
                mBankList.setGrid(row, index++, bi.name + "description", new GridView.Data(bi.name));
                mBankList.setGrid(row, index++, bi.price.ToString("f0") + bi.unit, onPurchaseGameIcon, new GridView.Data(bi.price), GridView.Mode.miBtn);
            }
        }
        else if (page == 1)
        {
            if (mBankList.rowCount > 1)
            {
                return;
            }

            // One corner object is shared by all the "com." rows on this page.
            GridView.Corner ppcorner;
            ppcorner = new GridView.Corner();
            ppcorner.style.normal.textColor = Color.cyan;
            ppcorner.style.normal.background = DataMgr.uiTexture("paypal");
            ppcorner.text = string.Empty;

            foreach (BankItem bi in DataMgr.gameServer.bank)
            {
                index = 0;
                if (bi.name.StartsWith("com."))
                {
                    GridView.Row row = mBankList.addRow();

                    // The item name must contain a '-', because the part after the first '-'
                    // becomes the label key. A name without one throws when nameParts[1] is read.
                    string[] nameParts = bi.name.Split('-');
                    // Example: name "a-b", price 4.99 and unit "x" give "a-b-4.99-x" as the row
                    // data and "b" as the label key.
                    string purchaseData = string.Format("{0}-{1}-{2}", bi.name, bi.price, bi.unit);

                    mBankList.setGrid(row, index++, nameParts[1], new GridView.Data(purchaseData), GridView.Mode.miLabel).corner_lt = ppcorner;
                    mBankList.setGrid(row, index++, nameParts[1] + "description", new GridView.Data(bi.name));
                    // f2 keeps two decimals, so 4.99 shows as "4.99$"; the other rows use f0
                    // followed by their unit.
                    mBankList.setGrid(row, index++, bi.price.ToString("f2") + "$", onPurchaseMiIconByPaypal, new GridView.Data(bi.price));
                }
                else
                {
                    GridView.Row row = mBankList.addRow();

                    mBankList.setGrid(row, index++, bi.name, new GridView.Data(bi.tmpl), GridView.Mode.moneyLabel);
                    mBankList.setGrid(row, index++, bi.name + "description", new GridView.Data(bi.name));
                    mBankList.setGrid(row, index++, bi.price.ToString("f0") + bi.unit, onPurchaseGameIcon, new GridView.Data(bi.price), GridView.Mode.miBtn);
                }
            }
        }

    }

    /// <summary>
    /// Sets the page strip to a single page anchored to mRoom1List's top-right corner and makes the
    /// page-number builder its indexChanged handler, so the list is built when the strip reports an
    /// index.
    /// </summary>
    public void showBankList()
    {
        UnityEngine.Debug.Log("showBankList");

        mIndexPage.resize(1);
        mIndexPage.rect = Rector.rect(mIndexPage.rect, mRoom1List.rect, GUIAlign.RightTop, GUIAlign.RightBottom);
        mIndexPage.setPage(0, DataMgr.uiTexture("googlewallet"));
        mIndexPage.indexChanged = showBankList;
        mIndexPage.visible = true;
    }


    /// <summary>
    /// A failed purchase shows nothing. Contains here is a substring test on one comma-joined
    /// string, so a type such as "gem" gets a plain OK popup. Any other type gets an offer to equip
    /// it through onEquipItemOK.
    /// </summary>
    public void showShopBuyResult(bool successfully, int tmpl)
    {
        if (!successfully) return;

        PropData pd;
        pd = DataMgr.prop(tmpl);

        if ("none,material,combine,gem,vip,lacquer,skin,decal".Contains(pd.type))
        {
            DataMgr.pop.showOK();
            DataMgr.pop.contentText = DataMgr.localString("purchaseok");
        }
        else
        {
            DataMgr.pop.showOK(pd, onEquipItemOK);
            DataMgr.pop.contentText = DataMgr.localString("purchaseokequipit?");
        }
    }
}
