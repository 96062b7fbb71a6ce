/*
 * Draws the main menu: four stacked buttons, an offline label, a version label and an icon button,
 * with choices reported by name through the onBtnClicked event. setLayout builds the layout upward
 * from the box bottom, update advances the notification fade, and onGUI draws the notification,
 * the buttons and the connectivity label. The online button first checks genuine status and
 * network reachability. Over mobile data it asks for confirmation through the shared popup, whose
 * OK callback continueConnect raises the online event.
 */
using UnityEngine;

public class MainMenu : UIElement
{
    public delegate void OnBtnClicked(string btnName, params object[] objs);
	public event OnBtnClicked onBtnClicked;
 
	Rect boxRect;

    Rect btn1Rect;
    Rect btn2Rect;
    Rect btn3Rect;
    Rect btn4Rect;
    Rect mTwitterBtnRect;
    Rect mOfflineRect;
    Rect mVersionRect;
   public Notification msg= new Notification();
    public MainMenu()
    {

    }
	public override void setLayout(float x,float y,float w,float h,GUIAlign a)
	{
		base.setLayout(x,y,w,h,a);
		float bw = 220;
		float bh = 64;
		boxRect = Rector.scaleRect(120, -100, 280, 350, GUIAlign.LeftBottom);
        // Button 4 sits 20 scaled pixels above the box bottom, and each earlier button has its
        // bottom on the top of the next, so from top to bottom the order is btn1 to btn4.
        btn4Rect = Rector.scaleRect(0, -20, bw, bh, boxRect, GUIAlign.Bottom);
        btn3Rect = Rector.scaleRect(0, -20, bw, bh, btn4Rect, GUIAlign.Bottom, GUIAlign.Top);
		btn2Rect = Rector.scaleRect(0, -20, bw, bh, btn3Rect, GUIAlign.Bottom,GUIAlign.Top);
        btn1Rect = Rector.scaleRect(0, -20, bw, bh, btn2Rect, GUIAlign.Bottom, GUIAlign.Top);
        // The offline label starts at the right edge of the top button and is half a button tall.
        mOfflineRect = Rector.rect(0, 0, 256, bh/2, btn1Rect, GUIAlign.Left, GUIAlign.Right);

        mVersionRect = Rector.scaleRect(0, 0, 128, 20, GUIAlign.RightBottom);
        mTwitterBtnRect = Rector.scaleRect(10, -10, DataMgr.btnTwitterStyle.normal.background.width, DataMgr.btnTwitterStyle.normal.background.height, GUIAlign.LeftBottom);
        mTwitterBtnRect = Utility.bestRect(mTwitterBtnRect, DataMgr.btnTwitterStyle.normal.background);
    }

    public void update()
    {
        msg.update();

    }
    public void onGUI()
	{
		if (!visible)
        {
            return;
        }
        msg.draw();
		mainMenu();
        network();

    }

    /// <summary>
    /// Shows the red offline label only while no network is reachable, then restores the shared
    /// label style that other frames also use.
    /// </summary>
    void network()
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {

            DataMgr.labelStyle.font = DataMgr.sysFont;
            DataMgr.labelStyle.fontSize = Rector.fontSize(20);
            DataMgr.labelStyle.alignment = TextAnchor.MiddleLeft;

            DataMgr.labelStyle.normal.textColor = Color.red;

            GUI.Label(mOfflineRect, DataMgr.localString("Offline"), DataMgr.labelStyle);
           
            DataMgr.resetLabelStyle();
            return;
        }
       

    }
    void continueConnect(PopFrame.Button btn)
    {
        // Hides the popup before raising the online event, which the direct click path also
        // raises.
        DataMgr.pop.hide();

        onBtnClicked("MainMenu_Online");
    }
    void mainMenu()
    {
        // Holds the event name of the button clicked in this pass; empty means no menu event is
        // raised.
        string click = string.Empty;


        if(Utility.outlineButton(btn1Rect, DataMgr.localString("Online Game"), DataMgr.btnStyle))
        {
            if (hasHacked())
            {
                msg.text = "Your Game Has been Hacked, Please reinstall it.";
                return;
            }
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // The popup's content text is set after the popup is shown.
                DataMgr.pop.showOK(DataMgr.pop.defaultCallback);
                DataMgr.pop.contentText = DataMgr.localString("NoNetwork");
                return;
            }
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                DataMgr.pop.showOKNO(continueConnect);
                DataMgr.pop.contentText = DataMgr.localString("WifiBetter");
                return;
            }
            click = "MainMenu_Online";

        }
        if (Utility.outlineButton(btn2Rect, DataMgr.localString("Single Practice"), DataMgr.btnStyle))
        {

            if (hasHacked())
            {
                msg.text = "Your Game Has been Hacked, Please reinstall it.";
                return;
            }
            click = "MainMenu_Single";
        }
        if (Utility.outlineButton(btn3Rect, DataMgr.localString("Option"), DataMgr.btnStyle))
        {
            click = "MainMenu_Option";
        }
        if (Utility.outlineButton(btn4Rect, DataMgr.localString("About"), DataMgr.btnStyle))
        {
            click="MainMenu_About";
        }
        // The event is raised once, after all four buttons have been checked.
        if (click.Length >0)
		{
		if (onBtnClicked != null)
		{
	    onBtnClicked(click);
        }
        }
        if (GUI.Button(mTwitterBtnRect,string.Empty, DataMgr.btnTwitterStyle))
        {
            // The icon button raises the event with the name sound_only, separately from the click
            // variable.
            onBtnClicked("sound_only");
        }

        // The shared label style is adjusted for the version label and then reset.
        DataMgr.labelStyle.normal.textColor = Color.white;
        DataMgr.labelStyle.fontSize = Rector.fontSize(20);
        DataMgr.labelStyle.alignment = TextAnchor.MiddleRight;
        Utility.outlineLabel(mVersionRect,"TW"+ DataMgr.versionBundle, DataMgr.labelStyle,Color.black);
        DataMgr.resetLabelStyle();


    }

    private bool hasHacked()
    {
        // Reports a hacked build only where Unity can check genuineness; elsewhere this returns
        // false.
        return Application.genuineCheckAvailable && !Application.genuine;
    }
}
