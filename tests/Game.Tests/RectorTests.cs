using System;
using UnityEngine;
using UnityStandIn;
using Xunit;

// Rector's placement and UIElement's rules, on a 1920x900 screen: xscale 1.5, yscale 1.25.
public class RectorTests : IDisposable
{
    public RectorTests() { Gui.SetScreen(1920, 900); }

    public void Dispose() { Gui.SetScreen(1280, 720); }

    static void Same(Rect want, Rect got)
    {
        Assert.True(Math.Abs(want.x - got.x) < 1e-3 && Math.Abs(want.y - got.y) < 1e-3
            && Math.Abs(want.width - got.width) < 1e-3 && Math.Abs(want.height - got.height) < 1e-3,
            "want " + want + ", got " + got);
    }

    [Fact]
    public void OneAlignment_PutsTheRectOnThatPoint_OffsetsInGuiCoordinates_ScaledOnlyByScaleRect()
    {
        // SubMenu's back button: 5 right of and 5 up from the bottom-left corner.
        Same(new Rect(7.5f, 813.75f, 96, 80), Rector.scaleRect(5, -5, 64, 64, GUIAlign.LeftBottom));
        Same(new Rect(1816.5f, 813.75f, 96, 80), Rector.scaleRect(-5, -5, 64, 64, GUIAlign.RightBottom));
        Same(new Rect(864, 370, 192, 160), Rector.scaleRect(0, 0, 128, 128, GUIAlign.Center));
        // rect() takes pixels.
        Same(new Rect(860, 10, 200, 60), Rector.rect(0, 10, 200, 60, GUIAlign.Top));
        Same(new Rect(1720, 400, 200, 100), Rector.rect(0, 0, 200, 100, GUIAlign.Right));
        Same(new Rect(30, 40, 10, 10), Rector.rect(30, 40, 10, 10, GUIAlign.None));
        // Inside a parent: the room start button at the bottom of the room menu.
        Same(new Rect(208, 410, 384, 90), Rector.scaleRect(0, 0, 256, 72, new Rect(100, 100, 600, 400), GUIAlign.Bottom));
    }

    [Fact]
    public void TwoAlignments_PutPointAOfTheRectOnPointApOfTheParent()
    {
        // SubMenu's buttons: (Top, Bottom) stacks each 5 scaled units below the one before.
        Rect menu = Rector.rect(120 * Rector.xscale, 20 * Rector.xscale, Screen.width * 0.2f, Screen.height * 0.6f, GUIAlign.Left);
        Rect b1 = Rector.rect(0, 5 * Rector.yscale, 300, 75, menu, GUIAlign.Top);
        Rect b2 = Rector.rect(0, 5 * Rector.yscale, b1.width, b1.height, b1, GUIAlign.Top, GUIAlign.Bottom);
        Same(new Rect(222, 216.25f, 300, 75), b1);
        Same(new Rect(222, 297.5f, 300, 75), b2);
        // (Right, Left) chains leftwards: secu 10 units left of chat.
        Rect chat = Rector.scaleRect(-5, -5, 64, 64, GUIAlign.RightBottom);
        Same(new Rect(1705.5f, 813.75f, 96, 80), Rector.scaleRect(-10, 0, 64, 64, chat, GUIAlign.Right, GUIAlign.Left));
        // (Center, LeftTop): the unread badge centred on the chat button's top-left corner, moved by (10, 10).
        Same(new Rect(1807.5f, 806.25f, 48, 40), Rector.scaleRect(10, 10, 32, 32, chat, GUIAlign.Center, GUIAlign.LeftTop));
        // Moving a rect keeps its size and drops its old place (the index page under a box).
        Same(new Rect(650, 500, 50, 20), Rector.rect(new Rect(999, 999, 50, 20), new Rect(100, 100, 600, 400), GUIAlign.RightTop, GUIAlign.RightBottom));
    }

    [Fact]
    public void SquaresAndSpans_AreDerivedFromTheirRects()
    {
        // The icon buttons are made square on a non-uniform scale, about their centre.
        Rect chat = Rector.scaleRect(-5, -5, 64, 64, GUIAlign.RightBottom);
        Same(new Rect(1824.5f, 813.75f, 80, 80), Rector.smallSquareRect(chat));
        Same(new Rect(100, 100, 200, 200), Rector.bigSquareRect(new Rect(100, 100, 200, 50), GUIAlign.LeftTop));
        Same(new Rect(100, 25, 200, 200), Rector.bigSquareRect(new Rect(100, 100, 200, 50)));
        // GameUI's aura strip: from kill2Rect's right-top (+5, 0) to the minimap's left-bottom (-5, 0).
        Rect kill2 = new Rect(100, 20, 200, 40);
        Rect miniMap = new Rect(1600, 0, 300, 250);
        Same(new Rect(307.5f, 20, 1285, 230), Rector.scaleRect(5, 0, -5, 0, kill2, miniMap, GUIAlign.RightTop, GUIAlign.LeftBottom));
    }

    class Probe : UIElement
    {
        public bool storedWhenTold;
        protected override void onVisible(bool v) { storedWhenTold = mVisible; }
        public Rect onScreen(float x, float y, float w, float h, GUIAlign a) { return rector(x, y, w, h, a, (UIElement)null); }
    }

    [Fact]
    public void UIElement_HitTestsYUpPoints_TellsVisibilityBeforeStoring_AndANullParentIsTheScreen()
    {
        Probe e = new Probe();
        e.setLayout(new Rect(100, 50, 200, 100));
        Assert.True(e.contains(new Vector2(150, 900 - 60)));
        Assert.False(e.contains(new Vector2(150, 60)));

        // ScoreFrame compares mVisible with the new value to see a real change.
        e.visible = false;
        Assert.True(e.storedWhenTold);
        Assert.False(e.visible);

        // GameInfoPanel places a bar with a null parent.
        Same(new Rect(0, 395, 1920, 30), e.onScreen(0, -40, Screen.width, 30, GUIAlign.Center));
    }
}
