/*
 * Static helpers for Unix timestamps, renderer visibility and combined bounds, thin file wrappers,
 * component-wise vector products, reversible scrambling of int and float values, RGB extraction
 * from textures, and intersecting a ray with a plane of fixed z.
 */
using UnityEngine;
using System;
using System.IO;

internal sealed class Utils {
  #region Zeitstempel

  internal static readonly DateTime UtcUnixBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

  internal static uint GetUnixTimestamp() {
    // Whole seconds since the Unix epoch; the cast drops the fractional part.
    return (uint)(DateTime.UtcNow - UtcUnixBase).TotalSeconds;
  }

  internal static DateTime GetDateTimeFromTimestamp(string timestamp) {
    // The string must hold whole seconds that fit in an int, otherwise int.Parse throws.
    return new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(int.Parse(timestamp));
  }

  #endregion

  #region Sichtbarkeit

  internal static bool IsVisible(Plane[] planes, Renderer renderer) {
    // True when the renderer's world-space bounds intersect the volume enclosed by the given
    // planes, such as camera frustum planes.
    return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
  }

  internal static Bounds CalculateMeshRendererBoundsInChildren(GameObject root) {
    Bounds bounds = new Bounds();
    bool isFirst = true;

    // GetComponentsInChildren also includes a MeshRenderer on root itself.
    foreach (var renderer in root.GetComponentsInChildren<MeshRenderer>()) {
      if (isFirst) {
        // The first renderer seeds the box, so the origin is not pulled into the union the way a
        // default Bounds would pull it in.
        bounds = renderer.bounds;
        isFirst = false;
        continue;
      }

      bounds.Encapsulate(renderer.bounds);
    }

    // When there is no MeshRenderer, the result is an empty Bounds at the origin.
    if (isFirst) {
      return new Bounds();
    }

    return bounds;
  }

  #endregion

  #region File handling

  internal static string ReadAllText(string path) {
    return File.ReadAllText(path);
  }

  internal static void CreateTextFile(string path, string text) {
    // Writes UTF-8 without a byte order mark and replaces any existing file.
    File.WriteAllBytes(path, System.Text.Encoding.UTF8.GetBytes(text));
  }

  internal static void MoveFile(string oldPath, string newPath) {
    File.Move(oldPath, newPath);
  }
  #endregion

  #region General purpose extensions

  internal static Vector2 MultiplyComponents(Vector2 a, Vector2 b) {
    return new Vector2(a.x * b.x, a.y * b.y);
  }

  internal static Vector3 MultiplyComponents(Vector3 a, Vector3 b) {
    return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
  }

  #endregion

  #region Cheat prevention

  internal static int Obfuscate(int original) {
    // Rotates the 32 bits left by 5, moving the top 5 bits to the bottom; for example, 1 becomes
    // 32 before the XOR mask.
    uint tmp = (uint)(original & 0xf8000000); // first 5 bits only
    return (((original << 5) | (int)(tmp >> 27)) ^ unchecked((int)0x9d5b7a23));
  }

  internal static int Deobfuscate(int obfuscated) {
    // Removes the XOR mask, then rotates right by 5, so the two int methods are exact inverses for
    // every int.
    uint tmp = (uint)(obfuscated ^ unchecked((int)0x9d5b7a23));
    uint low = tmp & 0x1f;
    return (((int)(tmp >> 5)) | ((int)(low << 27)));
  }

  internal static float Obfuscate(float original) {
    // Scales by a fixed negative factor; dividing by the same factor restores the value, up to
    // float rounding.
    return original * -7935.5234f;
  }

  internal static float Deobfuscate(float obfuscated) {
    return obfuscated / -7935.5234f;
  }

  #endregion

  internal static byte[] GetPixelData(Texture2D tex) {
    var colors = tex.GetPixels32();
    // Three bytes per pixel, r then g then b, in GetPixels32 order; alpha is dropped.
    var data = new byte[colors.Length * 3];
    for (var i = 0; i < colors.Length; i++) {
      var di = i * 3;
      data[di] = colors[i].r;
      data[di + 1] = colors[i].g;
      data[di + 2] = colors[i].b;
    }

    return data;
  }

  internal static Vector3 IntersectRayWithZPlane(Ray worldRay, float z) {
    var zDiff = z - worldRay.origin.z;
    // m is the number of direction lengths needed to reach z. A direction with zero z yields
    // infinite or NaN components.
    var m = zDiff / worldRay.direction.z;
    return worldRay.origin + worldRay.direction * m;
  }
}
