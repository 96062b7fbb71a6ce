using UnityEngine;

/// <summary>
/// Simple room browser. Rooms are shown as numbered buttons from 1 to roomNum.
/// </summary>
public class RoomList : UIElement
{
	// Token: 0x060006A0 RID: 1696 RVA: 0x00024F95 File Offset: 0x00023195
	public RoomList()
	{
		// The device name is used as the default player name.
		this.mAutoName = SystemInfo.deviceName;
		this.userName = this.mAutoName;
	}

	// Token: 0x060006A1 RID: 1697 RVA: 0x00024FCC File Offset: 0x000231CC
	public override void setLayout(float x, float y, float w, float h, GUIAlign a)
	{
		base.setLayout(x, y, w, h, a);
		this.nameRect = this.rector(10f, 30f, this.rect.width * 0.12f, this.rect.height * 0.1f, GUIAlign.LeftTop, this);
		this.inputNameRect = this.rector(0f, 0f, this.rect.width * 0.2f, this.rect.height * 0.1f, this.nameRect, GUIAlign.Left, GUIAlign.Right);
		this.passRect = this.rector(10f, 0f, this.rect.width * 0.18f, this.rect.height * 0.1f, this.inputNameRect, GUIAlign.Left, GUIAlign.Right);
		this.inputPassRect = this.rector(0f, 0f, this.rect.width * 0.2f, this.rect.height * 0.1f, this.passRect, GUIAlign.Left, GUIAlign.Right);
		this.submitRect = this.rector(10f, 0f, this.rect.width * 0.12f, this.rect.height * 0.1f, this.inputPassRect, GUIAlign.Left, GUIAlign.Right);
		this.btnBackRect = this.rector(10f, 0f, this.rect.width * 0.12f, this.rect.height * 0.1f, this.submitRect, GUIAlign.Left, GUIAlign.Right);
		this.btnGoRect = this.rector(0f, 10f, this.rect.width * 0.12f, this.rect.height * 0.1f, this.btnBackRect, GUIAlign.Top, GUIAlign.Bottom);
		// The room list starts 60 units below the name row. The first room button is then stacked
		// beneath this one.
		this.btnRoomsRect = this.rector(0f, 60f, this.rect.width * 0.7f, this.rect.height * 0.1f, this.nameRect, GUIAlign.LeftTop, GUIAlign.LeftBottom);
		this.room1Rect = this.btnRoomsRect;
	}

	// Token: 0x060006A2 RID: 1698 RVA: 0x0002518E File Offset: 0x0002338E
	public void onGUI(GUISkin skin)
	{
		if (!this.visible)
		{
			return;
		}
		if (GUI.Button(this.btnGoRect, "Quick Join") && this.onBtnClicked != null)
		{
			this.onBtnClicked("ProfileFrame_GO");
		}
		if (GUI.Button(this.btnBackRect, "Back") && this.onBtnClicked != null)
		{
			this.onBtnClicked("ProfileFrame_Back");
		}
		if (GUI.Button(this.btnRoomsRect, "Refresh Room List [" + this.roomNum + "][" + this.playerNum + "]") && this.onBtnClicked != null)
		{
			this.onBtnClicked("ProfileFrame_JoinRoom");
		}
		this.drawRoomList(skin);
	}

	// Token: 0x060006A3 RID: 1699 RVA: 0x00025248 File Offset: 0x00023448
	public void drawRoomList(GUISkin skin)
	{
		// Reset on every call, because the loop below moves room1Rect downward each time.
		this.room1Rect = this.btnRoomsRect;
		for (int i = 0; i < this.roomNum; i++)
		{
			this.room1Rect.y = this.room1Rect.y + (this.room1Rect.height + 10f);
			if (GUI.Button(this.room1Rect, "Room No." + (i + 1).ToString()))
			{
				// Stores the room number starting at 1. 0 means no room has been chosen.
				this.selectedRoom = i + 1;
			}
		}
	}

	public event RoomList.OnBtnClicked onBtnClicked;

	// Token: 0x04000390 RID: 912
	public string password = string.Empty;

	// Token: 0x04000391 RID: 913
	public string userName;

	// Token: 0x04000392 RID: 914
	public int playerNum;

	// Token: 0x04000393 RID: 915
	public int roomNum;

	// Token: 0x04000394 RID: 916
	public int selectedRoom;

	// Token: 0x04000395 RID: 917
	protected Rect nameRect;

	// Token: 0x04000396 RID: 918
	protected Rect inputNameRect;

	// Token: 0x04000397 RID: 919
	protected Rect passRect;

	// Token: 0x04000398 RID: 920
	protected Rect inputPassRect;

	// Token: 0x04000399 RID: 921
	protected Rect submitRect;

	// Token: 0x0400039A RID: 922
	protected Rect btnGoRect;

	// Token: 0x0400039B RID: 923
	protected Rect btnBackRect;

	// Token: 0x0400039C RID: 924
	protected Rect btnRoomsRect;

	// Token: 0x0400039D RID: 925
	protected Rect room1Rect;

	// Token: 0x0400039E RID: 926
	protected string mAutoName;

	// Token: 0x0400039F RID: 927
	protected string mPassword;

	// Token: 0x020000F1 RID: 241
	// (Invoke) Token: 0x060006A6 RID: 1702
	public delegate void OnBtnClicked(string btnName);
}
