/*
 * Scrolls a texture property on this object's renderer material every frame at scrollSpeed units
 * per second.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour
{
    private Material _material;
    [SerializeField]
    private Vector2 scrollSpeed = Vector2.right;
    [SerializeField]
    private string textureProp = "_MainTex";

    private Material material
    {
        get
        {
            if (_material == null)
            {
                // Renderer.material gives this object its own material instance, fetched once and
                // cached.
                _material = gameObject.GetComponent<Renderer>().material;
            }
            return _material;
        }
    }

    public void Update()
    {
        Vector2 offset = material.GetTextureOffset(textureProp);
        offset += scrollSpeed * Time.deltaTime;
        // The offset is kept below one in size, for example 0.95 plus 0.1 gives 0.05. A negative
        // value keeps its sign, so -1.2 becomes -0.2.
        offset = new Vector2(offset.x % 1, offset.y % 1);
        material.SetTextureOffset(textureProp, offset);
    }
}
