/*
 * Scrolls the main texture of a renderer's material at a constant speed, starting from a set
 * offset and tiling that ResetBehaviour restores.
 */
using UnityEngine;

public sealed class UVScroller : ResettableMonoBehaviour {

	public Renderer targetRenderer;

	public Vector2 uvScrollSpeed = Vector2.zero;
	public Vector2 uvScrollOffset = Vector2.zero;
	public Vector2 uvTiling = Vector2.one;
	
	public override void Start()
	{
		targetRenderer.material.mainTextureOffset = uvScrollOffset;
		targetRenderer.material.mainTextureScale = uvTiling;		
	}
	
    public override void OnPooled()
    {}

	void Update () 
	{
		Vector2 currentOffset = targetRenderer.material.mainTextureOffset + uvScrollSpeed * Time.deltaTime;
		// Wraps each axis so the offset stays small. For example, 1.2 becomes 0.2, and -1.3
		// becomes -0.3 because the remainder keeps the sign.
		if (Mathf.Abs(currentOffset.x) >= 1)
            currentOffset.x = currentOffset.x % 1;
        if (Mathf.Abs(currentOffset.y) >= 1)
            currentOffset.y = currentOffset.y % 1;
        targetRenderer.material.mainTextureOffset = currentOffset;
    }
	
    public override void ResetBehaviour()
    {
        targetRenderer.material.mainTextureOffset = uvScrollOffset;
        targetRenderer.material.mainTextureScale = uvTiling;
    }
}
