using UnityEngine;

public class PMan : MonoBehaviour
{
    public Material[] materials;

    // Start is called before the first frame update
    void Start()
    {
        // Replaces the particle renderer's shared material array; array order maps to material
        // slots.
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sharedMaterials = materials;
    }
}
