/*
 * Flashes a sprite by driving the "_Highlight" colour of one of its materials. Start picks the
 * material whose name contains "harrissprites" and keeps this renderer's own instance of it. Flash
 * sets a colour and restarts the fade, and Update fades the highlight back to black over
 * flashFadeDuration.
 */
using UnityEngine;

public class SpriteShaderHelper : MonoBehaviour {

    public float flashFadeDuration = 0.2f;

    private Material spriteMaterial;

    bool isFlashing;
    float flashFadeRemaining;
    Color flashColor;

    void Start()
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        for(int i = 0; i < spriteRenderer.sharedMaterials.Length; i++)
        {
            if (spriteRenderer.sharedMaterials[i].name.ToLower().Contains("harrissprites"))
            {
                // The index found in sharedMaterials is used in the materials array, so the
                // matching per-renderer instance is edited and other sprites sharing the material
                // stay unchanged.
                spriteMaterial = spriteRenderer.materials[i];
                break;
            }
        }
        if(spriteMaterial == null)
        {
            Debug.LogError("SpriteShaderHelper failed to find appropriate material on local SpriteRenderer");
        }
    }

    void OnDestroy()
    {
        // The copy that .materials made belongs to this object alone.
        Destroy(spriteMaterial);
    }

    void Update()
    {
        if (isFlashing)
        {
            flashFadeRemaining -= Time.deltaTime;
            // The blend goes from 1 to 0; e.g. duration 0.2 with 0.1 remaining gives half the
            // flash colour.
            spriteMaterial.SetColor("_Highlight", Color.Lerp(Color.black, flashColor, flashFadeRemaining / flashFadeDuration));
            if (flashFadeRemaining <= 0)
            {
                spriteMaterial.SetColor("_Highlight", Color.black);
                flashFadeRemaining = 0;
                isFlashing = false;
            }
        }
    }
    
    public void Flash(Color flashColor)
    {
        isFlashing = true;
        // A new flash while one is running restarts the full fade with the new colour.
        flashFadeRemaining = flashFadeDuration;
        this.flashColor = flashColor;
        
    }
}
