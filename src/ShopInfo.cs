/*
 * Plain data for inventory slots and shop items. A Slot's life and maxLife start at -1, and Item's
 * copy constructor copies all eight of Item's fields.
 */
using UnityEngine;

public class Slot
{
	public int tmpl;
	public int num;
	public int used;
	public int saled;
	public float life=-1f;
	public float maxLife=-1f;
	public float timer;
}

public class Item
{
	public Item()
	{
	}

    public Item(Item m)
    {
        id = m.id;
        tmpl = m.tmpl;
        num = m.num;
        day = m.day;
        money = m.money;
        mi = m.mi;
		sfactor = m.sfactor;
		gfactor = m.gfactor;
    }

    public int id;
	public int tmpl;
	public int num;
	public int money;
	public int mi;
	public int sfactor=1;
	public int gfactor=1;
	public float day;
}
