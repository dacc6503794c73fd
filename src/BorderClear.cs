/*
 * Draws two textured vertical strips in screen pixels, one at the inner edge of each black bar
 * beside the game area, after the attached camera renders. The camera is enabled only while
 * PlatformScreen.ClearScreenBordersRequired is true. Each PlatformScreen change rebuilds the
 * cached vertices and texcoords, and OnPostRender draws them once per material pass.
 */
using UnityEngine;

public class BorderClear : MonoBehaviour
{

    public Material borderMaterial;

    Vector3 [] vertices = new Vector3[8];
    Vector3 [] texcoords = new Vector3[8];

    int borderWidth;
    int blackWidth;
    int leftOffset;
    int rightOffset;
    float leftTexOffset;
    int rightBorderWidth;
    float rightTexWidth;

    void Start()
    {
        PlatformScreen.OnChanged += new PlatformScreenChanged(PlatformScreen_OnChanged);
        PlatformScreen_OnChanged();   
    }

    void OnDestroy()
    {
        PlatformScreen.OnChanged -= new PlatformScreenChanged(PlatformScreen_OnChanged);
    }

    void PlatformScreen_OnChanged()
    {
        GetComponent<Camera>().enabled = PlatformScreen.ClearScreenBordersRequired;

        borderWidth = borderMaterial.mainTexture.width;
        // Half of the screen width left over beside the game area. For example, Screen.width 1280
        // and GameWidth 1024 give 128.
        blackWidth = (Screen.width - PlatformScreen.GameWidth) / 2;        

        leftOffset = blackWidth - borderWidth;
        rightOffset = Screen.width - blackWidth;

        leftTexOffset = 0;
        rightBorderWidth = borderWidth;
        rightTexWidth = 1.0f;
        // When the bar is narrower than the texture, the texture is cropped from its outer side
        // and the strip starts at x 0. For example, texture width 256 and bar width 128 give
        // leftOffset -128, leftTexOffset 0.5 and rightTexWidth 0.5, so a 128 px strip shows the
        // inner half of the texture on each side.
        if (leftOffset < 0)
        {
            // Left black bar is smaller than border texture
            leftTexOffset = (float)(-leftOffset) / (float)borderWidth;
            rightTexWidth = 1.0f - leftTexOffset;
            borderWidth = blackWidth;
            leftOffset = 0;
        }

        texcoords[0] = new Vector3(leftTexOffset, 1, 0);
        vertices [0] = new Vector3(leftOffset, Screen.height+1, 0);

        texcoords[1] = new Vector3(1, 1, 0);
        vertices [1] = new Vector3(leftOffset + borderWidth, Screen.height+1, 0);

        texcoords[2] = new Vector3(1, 0, 0);
        vertices [2] = new Vector3(leftOffset + borderWidth, 0, 0);

        texcoords[3] = new Vector3(leftTexOffset, 0, 0);
        vertices [3] = new Vector3(leftOffset, 0, 0);

        // The right quad runs u from 1 at its inner edge down to 1 - rightTexWidth outward, so it
        // mirrors the left quad, whose u rises toward the game area.
        texcoords[4] = new Vector3(1, 1, 0);
        vertices [4] = new Vector3(rightOffset, Screen.height+1, 0);

        texcoords[5] = new Vector3(1 - rightTexWidth, 1, 0);
        vertices [5] = new Vector3(rightOffset + borderWidth, Screen.height+1, 0);

        texcoords[6] = new Vector3(1 - rightTexWidth, 0, 0);
        vertices [6] = new Vector3(rightOffset + borderWidth, 0, 0);

        texcoords[7] = new Vector3(1, 0, 0);
        vertices [7] = new Vector3(rightOffset, 0, 0);
    }

    void OnPostRender()
    {
        GL.PushMatrix();
        // Pixel matrix, so the cached vertex coordinates are screen pixels with the origin at the
        // bottom left; PopMatrix restores the previous matrices.
        GL.LoadPixelMatrix();

        for (int i = 0; i < borderMaterial.passCount; ++i)
        {
            borderMaterial.SetPass(i);
            GL.Begin(GL.QUADS);
            // Eight vertices form two quads of four: indices 0-3 are the left strip and 4-7 the
            // right.
            for (int q = 0; q < 8; ++q)
            {
                GL.TexCoord(texcoords[q]);
                GL.Color (Color.gray);
                GL.Vertex(vertices[q]);
            }
            GL.End();
        }

        GL.PopMatrix();
    }
}
