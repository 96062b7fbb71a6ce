/*
 * Holds server, version, masking and key settings as serialized component fields, and init copies
 * them into the static DataMgr store. init does nothing when a GameObject named GameServer exists
 * in the scene.
 */
using UnityEngine;

/// <summary>
/// 数据中心资源载体
/// </summary>
[AddComponentMenu("TankLogic/DataCenter")]
public class DataCenter : MonoBehaviour 
{
    #region SERVER SETTINGS

    public string mainHostIP = string.Empty;   
	public int bundleVersionCode = 1;
	public string versionBundle = string.Empty;
	public string compatibleVersions = string.Empty;
	public string encryptKey = string.Empty;
	public string httpCrpKey = string.Empty;
	public string googleKey = string.Empty;

	#endregion

	#region ENCRYPT SETTINGS

	public int verCorde=0;
	public int intMaskValue1 = 0;
	public int intMaskValue2 = 0;
	public int intMaskValue3 = 0;
	
	public float floatMaskValue1 = 0;
	public float floatMaskValue2 = 0;
	public float floatMaskValue3 = 0;
	
	#endregion

    public float grenadeCDTime;

    public float baseGravity;

    /// <summary>
    /// 加密数据
    /// </summary>
    public byte[] encryptBytes;

    /// <summary>
    /// Copies each field into the matching DataMgr static, with verCorde going to DataMgr.verCode.
    /// It must run before any code that reads these DataMgr values.
    /// </summary>
    public void init()
    {
        // When a GameServer object is present, the DataMgr values stay as they were set before.
        if(GameObject.Find("GameServer") != null)
        {
            return;
        }

		DataMgr.mainHostIP = mainHostIP;

		DataMgr.intMaskValue1	= this.intMaskValue1;
		DataMgr.intMaskValue2	= this.intMaskValue2;
		DataMgr.intMaskValue3	= this.intMaskValue3;

		DataMgr.floatMaskValue1	= this.floatMaskValue1;
		DataMgr.floatMaskValue2	= this.floatMaskValue2;
		DataMgr.floatMaskValue3	= this.floatMaskValue3;

		DataMgr.verCode = this.verCorde;
		
		DataMgr.versionBundle = versionBundle;
		DataMgr.compatibleVersions = compatibleVersions;
        DataMgr.grenadeCDTime = grenadeCDTime;
        DataMgr.baseGravity = baseGravity;
		DataMgr.googleKey = googleKey;

		DataMgr.encryptKey = encryptKey;
		DataMgr.httpCrpKey = httpCrpKey;
		DataMgr.encryptBytes = encryptBytes;
    }
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
