/*
 * Turns an object's renderers, skinned meshes, Animation and Projector on while two conditions
 * hold: its target is in the main camera's view, and the object lies within dises[level] times
 * factor of the camera. Everything is turned off otherwise, or whenever visible is false.
 */
using UnityEngine;

[AddComponentMenu("TankLogic/LodChecker")]
public class LodChecker : MonoBehaviour
{
    public Transform target;
    public bool visible = true;

    /// <summary>
    /// Index into dises; the default of 6 gives 70 units.
    /// </summary>
    public int level = 6;
    public float[] dises = new float[]{
        10,
        20,
        30,
        40,
        50,
        60,
        70,
        80,
        90,
        100,
        120,
        140,
        160,
        180,
        200,
        240,
        260,
        300,
    };

    private float mDistance = 99999;
    private bool mActive = true;
    private bool mWillRender = true;
    /// <summary>
    /// Shared by all instances, so changing it scales every cutoff at once; 2 doubles them.
    /// </summary>
    public static float factor = 1;

    void Start()
    {
        // The distance is read only once, here, so later changes to level have no effect.
        mDistance = dises[level];
        if (!target)
        {
            target = transform;
        }
    }

    void Update()
    {
        if (!visible)
        {
            setActive(false);
            return;
        }

        // Squared distances are compared, which avoids a square root.
        var in_dis = (transform.position - Camera.main.transform.position).sqrMagnitude <= Mathf.Pow(mDistance * factor, 2);
        setActive(Utility.inCamera(Camera.main, target.position,4.0f) && in_dis);
    }

    void OnBecameVisible()
    {
        mWillRender = true;
    }

    void OnBecameInvisible()
    {
        mWillRender = false;
    }

    private void setActive(bool active)
    {
        // A disabled renderer gets no visibility callbacks, so the flag counts only while it is on.
        active = active && (mWillRender || !mActive);
        if (active == mActive) return;
        mActive = active;
        if (GetComponent<Renderer>()) GetComponent<Renderer>().enabled = mActive;
        SkinnedMeshRenderer[] meshes = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer mesh in meshes)
            mesh.enabled = mActive;

        if (GetComponent<Animation>()) GetComponent<Animation>().enabled = mActive;
        Projector proj = GetComponent<Projector>();
        if (proj) proj.enabled = mActive;
    }
}
