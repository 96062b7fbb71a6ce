/*
 * A ground item that settles onto the surface below it, pulses its second material when isMine is
 * set, and reports layer 8 or 9 colliders touching its trigger through callback.
 */
using UnityEngine;

[AddComponentMenu("TankLogic/LandMine")]
public class LandMine : MonoBehaviour
{
    public delegate void CollideCallback(Transform user, Transform box, int owner,int layer);

    public int id;
    public int tmpl;
    public int owner;
    public int layer;
    public bool isMine;

    public LodChecker lodChecker;
    public MeshRenderer meshRender;
    public Texture[] textures;

    public CollideCallback callback;

    protected Material[] mats;

    void Start()
    {
        RaycastHit hit;
        // Casts down from 1000 units above, over 3000 units, against layer mask 1; with no hit the
        // item stays where it is.
        if (Physics.Raycast(transform.position + Vector3.up * 1000, -Vector3.up, out hit, 3000, 1))
        {
            transform.position = hit.point;
        }
        mats = meshRender.materials;
    }

    void LateUpdate()
    {
        if (meshRender.enabled && isMine)
        {
            var col = mats[1].GetColor("_BlendColor");
            col.a -= Time.deltaTime;
            col.r -= Time.deltaTime;
            // Alpha and red fall by one per second and reset to 1 at 0.3, so each pulse lasts
            // about 0.7 seconds.
            if (col.a <= .3f)
            {
                col.r = 1;
                col.a = 1;
            }
            mats[1].SetColor("_BlendColor", col);
        }
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.layer == 8 ||
            col.gameObject.layer == 9)
        {
            // In a single-player game the owner cannot set off their own item.
            if (col.transform.GetComponent<GameData>().ply.id == owner && GameMaster.Instance.singleGame) return;
            // The handler is filled in lazily, so a callback set before the first touch is used
            // instead.
            if (callback == null) callback += GameMaster.Instance.onLandMineUsed;
            callback.Invoke(col.transform, transform, owner, layer);
        }
    }

    public void setVisible(bool visible)
    {
        lodChecker.visible = visible;
    }

    public bool isVisible()
    {
        return lodChecker.visible;
    }
}
