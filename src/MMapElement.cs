/*
 * A minimap icon whose texture is set at start and whose colour and visibility are set by two
 * handlers.
 */
using UnityEngine;

[AddComponentMenu("TankLogic/MMapElement")]
public class MMapElement : MonoBehaviour
{
    public Texture tex;
    public Color col;

    // Use this for initialization
    void Start()
    {
        GetComponent<Renderer>().material.SetTexture("_MainTex", tex);
    }


    private void setMMapColour(Color c)
    {
        col = c;
        // col keeps the full colour, while the shader gets alpha 0.4.
        c.a = 0.4f;
        GetComponent<Renderer>().material.SetColor("_BlendColor", c);

        GetComponent<Renderer>().enabled = true;
        if (col == Color.blue)
        {
            // Each call with blue multiplies the scale again.
            transform.localScale *= 1.5f;
        }
        else if (col == Color.clear)
        {
            GetComponent<Renderer>().enabled = false;
        }
    }

    private void onShowTankBodyMmp(bool show)
    {
        // A clear icon stays hidden, whatever show says.
        if (col == Color.clear)
        {
            GetComponent<Renderer>().enabled = false;
            return;
        }
        GetComponent<Renderer>().enabled = show;
    }

}
