/*
 * Draws a room browser panel with buttons for quick join, going back and refreshing the list,
 * followed by one button per room, numbered from 1. setLayout chains each rectangle off an earlier
 * one through rector. drawRoomList stacks the room buttons below the refresh button. Clicking a
 * room only records its number in selectedRoom; the other buttons raise onBtnClicked for outside
 * code.
 */
using UnityEngine;

public class RoomList : UIElement
{
	public RoomList()
	{
		// userName defaults to the device's name.
		this.mAutoName = SystemInfo.deviceName;
		this.userName = this.mAutoName;
	}

	public override void setLayout(float x, float y, float w, float h, GUIAlign a)
	{
		base.setLayout(x, y, w, h, a);
		// Each rect is placed relative to the previous one, so the top row runs left to right:
		// name, name input, password, password input, submit, back. Quick join sits below back.
		this.nameRect = this.rector(10f, 30f, this.rect.width * 0.12f, this.rect.height * 0.1f, GUIAlign.LeftTop, this);
		this.inputNameRect = this.rector(0f, 0f, this.rect.width * 0.2f, this.rect.height * 0.1f, this.nameRect, GUIAlign.Left, GUIAlign.Right);
		this.passRect = this.rector(10f, 0f, this.rect.width * 0.18f, this.rect.height * 0.1f, this.inputNameRect, GUIAlign.Left, GUIAlign.Right);
		this.inputPassRect = this.rector(0f, 0f, this.rect.width * 0.2f, this.rect.height * 0.1f, this.passRect, GUIAlign.Left, GUIAlign.Right);
		this.submitRect = this.rector(10f, 0f, this.rect.width * 0.12f, this.rect.height * 0.1f, this.inputPassRect, GUIAlign.Left, GUIAlign.Right);
		this.btnBackRect = this.rector(10f, 0f, this.rect.width * 0.12f, this.rect.height * 0.1f, this.submitRect, GUIAlign.Left, GUIAlign.Right);
		this.btnGoRect = this.rector(0f, 10f, this.rect.width * 0.12f, this.rect.height * 0.1f, this.btnBackRect, GUIAlign.Top, GUIAlign.Bottom);
		this.btnRoomsRect = this.rector(0f, 60f, this.rect.width * 0.7f, this.rect.height * 0.1f, this.nameRect, GUIAlign.LeftTop, GUIAlign.LeftBottom);
		this.room1Rect = this.btnRoomsRect;
	}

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
		// The label shows roomNum and playerNum in brackets, for example "Refresh Room List
		// [3][12]".
		if (GUI.Button(this.btnRoomsRect, "Refresh Room List [" + this.roomNum + "][" + this.playerNum + "]") && this.onBtnClicked != null)
		{
			this.onBtnClicked("ProfileFrame_JoinRoom");
		}
		this.drawRoomList(skin);
	}

	public void drawRoomList(GUISkin skin)
	{
		// The rect is reset to the refresh button every frame. Each room then moves down by one
		// height plus 10 units, so room 1 sits just below the refresh button.
		this.room1Rect = this.btnRoomsRect;
		for (int i = 0; i < this.roomNum; i++)
		{
			this.room1Rect.y = this.room1Rect.y + (this.room1Rect.height + 10f);
			if (GUI.Button(this.room1Rect, "Room No." + (i + 1).ToString()))
			{
				this.selectedRoom = i + 1;
			}
		}
	}

	public event RoomList.OnBtnClicked onBtnClicked;

	public string password = string.Empty;

	public string userName;

	public int playerNum;

	public int roomNum;

	/// <summary>
	/// Room number counted from 1; it stays 0 until a room button is clicked.
	/// </summary>
	public int selectedRoom;

	protected Rect nameRect;

	protected Rect inputNameRect;

	protected Rect passRect;

	protected Rect inputPassRect;

	protected Rect submitRect;

	protected Rect btnGoRect;

	protected Rect btnBackRect;

	protected Rect btnRoomsRect;

	protected Rect room1Rect;

	protected string mAutoName;

	protected string mPassword;

	public delegate void OnBtnClicked(string btnName);
}
