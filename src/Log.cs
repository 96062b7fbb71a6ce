/*
 * Thin static wrappers over Unity's Debug logging; err goes to the error log and the other three
 * go to the normal log.
 */
using UnityEngine;

public class Log
{
    public static void sys(string str)
    {
        Debug.Log(str);
    }
    public static void dbg(string str)
    {
        Debug.Log(str);
    }
    public static void err(string str)
    {
        Debug.LogError(str);
    }
    public static void log(string str)
    {
        Debug.Log(str);
    }
}
