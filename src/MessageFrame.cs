/*
 * Keeps the most recent messages in a fixed array of maxLine slots, newest first. Each message has
 * text, a color taken from its type or given directly, and an empty flag. Drawing and per-frame
 * updating do nothing here.
 */
using UnityEngine;

public class MessageFrame: UIElement
{
    public class Message
    {
        public enum Type
        {
            Normal,//default
            System,//for dramatic start/end
            Chat,//for scene chat
        }
        public Type type;
        public string text = string.Empty;
        public bool empty=true;
        public Color color = Color.white;
        public int teamid;
        public void clear()
        {
            type = Type.Normal;
            text = string.Empty;
            empty= true;
            color = Color.white;
        }
    }

    protected Message[] mMsgs;

    public int maxLine = 5;

    public MessageFrame()
	{
        // The array size is fixed from maxLine at construction; changing maxLine later does not
        // resize it.
        mMsgs = new Message[maxLine];
        for(int i=0;i<mMsgs.Length; i++)
        {
            mMsgs[i] = new Message();
        }
    }

	public void update()
	{
        
    }
	public void onGUI(GUISkin skin)
	{

    }
    public Color messageColor(Message.Type t)
    {
        switch (t)
        {
            case Message.Type.Normal: return Color.white;
            case Message.Type.System: return Color.yellow;
            case Message.Type.Chat: return Color.green;
            default: return Color.white;

        }
    }

    public void addMessage(string str, Message.Type t)
    {
        Message msg = new Message();
        msg.type = t;
        msg.text = str;
        msg.empty = false;
        msg.color = messageColor(t);
        // Pushes the new message into slot 0 and shifts each older one down by swapping, so the
        // last one drops out. For example, [A,B,C,D,E] plus N gives [N,A,B,C,D].
        for (int i = 0; i < mMsgs.Length; i++)
        {
            Message tmp = mMsgs[i];
            mMsgs[i] = msg;
            msg= tmp;
        }
    }

    public void addMessage(string str)
    {
        addMessage(str, MessageFrame.Message.Type.Normal);
    }

    public void addMessage(string str, Color col)
    {
        // The type stays Normal here; only the color differs from the type-based overload.
        Message msg = new Message();
        msg.text = str;
        msg.empty = false;
        msg.color = col;
        for (int i = 0; i < mMsgs.Length; i++)
        {
            Message tmp = mMsgs[i];
            mMsgs[i] = msg;
            msg = tmp;
        }
    }
}
