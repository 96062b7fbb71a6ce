/*
 * Holds one bank entry: a template id, a name, a unit label and a price.
 */
using UnityEngine;

public class BankItem
{
	public int tmpl;
	public string name=string.Empty;
	public string unit = "[M]";
	public float price;
}
