/*
 * Fills the page with one full-screen texture, the splash image whose aspect format lies nearest
 * the screen's. It has no update logic, and back navigation is reported as unhandled.
 */
using System.Collections.Generic;
using UnityEngine;


public sealed class SplashScreenGuiManager : GuiManager
{
   public List<string> SplashScreens;
   public List<float> SplashScreenFormats;

   private void Start()
   {
      this.guiCamera.OnPostRenderEvent += this.cameraEventProvider_OnPostRenderEvent;
   }

   protected override void OnDestroy()
   {
      base.OnDestroy();
   }

   protected override void OnCleanUp()
   {
   }

   protected override void buildGui()
   {
      var tex = this.selectBestFittingSplashTexture();

      var bg = new GuiElement();
      bg.SizeRelParent = Vector2.one;
      bg.Content = new TextureGuiContent();
      (bg.Content as TextureGuiContent).Color = Color.white;
      (bg.Content as TextureGuiContent).BorderMaterial = this.opaqueMaterial;
      (bg.Content as TextureGuiContent).TexRect = new Rect(0, 0, 1, 1);
      (bg.Content as TextureGuiContent).Texture = tex;

      page.AddChild(bg);
   }

   /// <summary>
   /// SplashScreens and SplashScreenFormats are parallel lists indexed by SplashScreens.Count.
   /// Example: a 1920x1080 game area has aspect 1.778 and picks 1.778 over 1.333. The strict
   /// comparison keeps the earlier entry on a tie.
   /// </summary>
   private Texture2D selectBestFittingSplashTexture()
   {
      var screenAspect = (float)PlatformScreen.GameWidth / PlatformScreen.GameHeight;
      var bestResource = string.Empty;
      var bestFormatDif = float.MaxValue;

      for (var i = 0; i < this.SplashScreens.Count; i++)
      {
         var dif = Mathf.Abs(screenAspect - this.SplashScreenFormats[i]);
         if (bestFormatDif > dif)
         {
            bestFormatDif = dif;
            bestResource = this.SplashScreens[i];
         }
      }

      return Resources.Load("SplashScreens/" + bestResource, typeof(Texture2D)) as Texture2D;
   }

   protected override void OnUpdate()
   {
   }

   internal override bool NavigateBack()
   {
      return false;
   }
}
