/*
 * Constant build settings; ShouldShowDebug returns false whatever editorDefault is passed.
 */
using UnityEngine;

internal static class BuildInfo
{
   public const string CodeVersion = "1.4";
   public const string Label = "Testbuild";
   public const ServerEnvironment ServerEnvironment = global::ServerEnvironment.Live;
   public const int ShowDebugSwitch = -1;
   public const int Build = 0;
   public static bool ShouldShowDebug(bool editorDefault = false)
   {
      return false;
   }
}
