/*
 * Drives the GL-drawn interface straight through a shown GuiPage, then through a running
 * GameSession. Page sizes a page to a 720 x 1280 screen with one element over half its width and
 * height, and the mouse tests press and release at Inside and Outside while watching the element's
 * events, its content's texture offset and child lookup. The session tests first wait for the
 * start screen, build windows or managers on the game's thread through Call, and read the headless
 * "screen" listing.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The GL-drawn interface: its elements, looks and windows, and the manager that feeds them the mouse.</summary>
    public class GuiTests
    {
        /// <summary>
        /// Relative page coordinates: the element spans 0 to 0.5 on both axes, so a quarter in on
        /// each lands on it.
        /// </summary>
        private static readonly Vector3 Inside = new Vector3(0.25f, 0.25f, 0f);
        /// <summary>
        /// Three quarters on both axes is past the element's half-size extent, so this point misses
        /// it.
        /// </summary>
        private static readonly Vector3 Outside = new Vector3(0.75f, 0.75f, 0f);

        /// <summary>A shown page on a 720 x 1280 screen with one element on its lower left quarter.</summary>
        private static GuiPage Page(GuiElement element)
        {
            var page = new GuiPage();
            // Gives the page its pixel size, so the element's relative size has something to scale
            // against.
            page.OnScreenResolutionChanged(720f, 1280f);
            element.SizeRelParent = new Vector2(0.5f, 0.5f);
            page.AddChild(element);
            page.Show();
            return page;
        }

        [Fact]
        public void PressIsSentAsDownAndAReleaseOutsideEndsIt()
        {
            var button = new GuiElement();
            GuiPage page = Page(button);
            var events = new List<string>();
            button.OnMouseDown += (sender, b, pos, down) => events.Add("down " + down);
            button.OnClicked += (sender, b, pos, down) => events.Add("click");

            // The press inside fires OnMouseDown with down true. The release outside ends that
            // press without a click, and the later release inside finds no press left, so exactly
            // one event is recorded.
            page.HandleMouseDown(0, Inside);
            page.HandleMouseUp(0, Outside);
            page.HandleMouseUp(0, Inside);
            Assert.Equal(new[] { "down True" }, events);
        }

        [Fact]
        public void PressShowsItsOffsetAndAClickKeepsTheActiveLook()
        {
            var tab = new GuiElement { Content = new ScalableTextureGuiContent() };
            // OffsetX is the texture shift shown while pressed; ActiveOffset is the shift an
            // active element shows at rest.
            var look = new ScalableClickAnimationGuiBhvr(tab) { OffsetX = 0.5f, ActiveOffset = new Vector2(0f, 0.25f) };
            tab.SetBehaviour(look);
            GuiPage page = Page(tab);
            // Set after showing, so the press starts from the active look.
            look.Active = true;

            // While pressed, the pressed offset replaces the active one: FillPosTex becomes
            // (OffsetX, 0) = (0.5, 0).
            page.HandleMouseDown(0, Inside);
            Assert.Equal(new Vector2(0.5f, 0f), ((ScalableTextureGuiContent)tab.Content).FillPosTex);
            // The release inside is a click, which leaves Active set, and the rest offset (0,
            // 0.25) comes back.
            page.HandleMouseUp(0, Inside);
            Assert.True(look.Active);
            Assert.Equal(new Vector2(0f, 0.25f), ((ScalableTextureGuiContent)tab.Content).FillPosTex);
        }

        [Fact]
        public void UnnamedPageFindsItsChildAndDrawsATextureWithoutRect()
        {
            // The content gets a BorderMaterial but no rect, so the Draw at the end passes only if
            // drawing copes with the rect being unset.
            var image = new GuiElement { Name = "Image", Content = new TextureGuiContent { BorderMaterial = new Material() } };
            GuiPage page = Page(image);
            // The page itself has no Name; FindChild still matches the child by its name and
            // returns null for a name that is absent.
            Assert.Same(image, page.FindChild("Image"));
            Assert.Null(page.FindChild("Missing"));
            page.Draw();
        }

        [Fact]
        public void CouponWindowWithoutACouponShowsItsTitle()
        {
            using (var game = new GameSession())
            {
                // Runs the session for 3.5 seconds first, so GuiManager.Instance exists for the
                // code passed to Call.
                game.Run("wait 3.5");
                Assert.True((bool)game.Call(() =>
                {
                    GuiSetup layout = GuiLayouts.Layout("Coupon", "Close_Button_ClickArea", "CouponCode:Text", "Title:Text");
                    // Root's children follow the part names given after the window name, so index
                    // 2 is the Title text; its placeholders stay unreplaced when there is no
                    // coupon.
                    layout.Root.children[2].textContent.text = "%amount% EUR UNTIL %enddate%";
                    var window = new CouponWindow(GuiManager.Instance.page, layout);
                    window.Open();
                    return window.IsOpen() && PersistentState.Instance.GetCoupon() == null;
                }));
                // the headless display reads the legacy interface's texts as drawing does
                Assert.Contains("gui Title: %amount% EUR UNTIL %enddate%", game.Run("screen"));
            }
        }

        [Fact]
        public void RejectedSecondManagerLeavesTheLiveOneItsClicks()
        {
            using (var game = new GameSession())
            {
                game.Run("wait 3.5");
                game.Call(() =>
                {
                    // A second manager is created and destroyed at once; GuiManager.Instance must
                    // still be the first one.
                    Object.DestroyImmediate(new GameObject("SecondGui").AddComponent<StartScreenGuiManager>().gameObject);
                    GuiManager.Instance.window_OnShowPopup(null, "", "error/offline", null, null, null, false);
                    return null;
                });
                // The tap below closes the popup only if the live manager still receives the
                // clicks.
                Assert.Contains("gui PopupText_Label: YOU ARE OFFLINE", game.Run("screen"));
                // the popup's close area is its bottom third
                Assert.DoesNotContain("PopupText_Label", game.Run("tap 360 1067", "screen"));
            }
        }
    }
}
