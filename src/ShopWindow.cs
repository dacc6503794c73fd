/*
 * Lists purchasable premium products and shows the premium balance. Buttons are rebuilt from
 * Backend.ProductsByProductId whenever products load. Clicks go to Payment, whose completion event
 * shows an error or success message. The window closes itself when products are missing or the
 * connection drops. The balance label follows PersistentState changes.
 */
using System.Collections.Generic;
using UnityEngine;


internal sealed class ShopWindow : GuiWindow
{
   private GuiSetup productButtonSetup;
   private GuiElement itemContainer;

   internal ShopWindow(GuiPage page, GuiSetup guiSetup, GuiSetup shopItemSetup)
      : base(page, guiSetup)
   {
      this.productButtonSetup = shopItemSetup;

      ((TextGuiContent)this.windowContent["PremiumBalance_Label"].Content).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
      this.windowContent["Close_Button_ClickArea"].OnClicked += this.closeButton_OnClicked;
      
      this.itemContainer = this.windowContent["ProductContainer"];
      this.windowContent["Info_Label"].Visible = true;

      Payment.OnPurchaseCompleted += this.payment_OnProductPurchased;
      Backend.OnProductsLoaded += this.Backend_OnProductsLoaded;
      PersistentState.Instance.OnChanged += this.PersistentState_OnChanged;
      Backend.OnConnectivityChanged += this.Backend_OnConnectivityChanged;

      // Products loaded before this window existed are listed right away instead of waiting for
      // another load event.
      if (Backend.HasProducts)
      {
         this.Backend_OnProductsLoaded(true);
      }
   }

   protected override void dispose()
   {
      base.dispose();
      Backend.OnProductsLoaded -= this.Backend_OnProductsLoaded;
      Backend.OnConnectivityChanged -= this.Backend_OnConnectivityChanged;
      Payment.OnPurchaseCompleted -= this.payment_OnProductPurchased;
      PersistentState.Instance.OnChanged -= this.PersistentState_OnChanged;
   }

   /// <summary>
   /// Ignores success and checks HasProducts directly. Each call clears the container and renumbers
   /// from 0, so repeated loads never duplicate buttons. In debug builds a null-product entry takes
   /// index 0 and shifts real products down one slot. Products appear in dictionary enumeration
   /// order.
   /// </summary>
   private void Backend_OnProductsLoaded(bool success)
   {
      if (!Backend.HasProducts)
      {
         this.Close();
         return;
      }

      this.itemContainer.RemoveAllChildren();
      int menuItemIndex = 0;

      if (BuildInfo.ShouldShowDebug(true))
      {
         this.itemContainer.AddChild(this.CreateShopItemButton(null, menuItemIndex++));
      }

      this.windowContent["Info_Label"].Visible = false;

      foreach (KeyValuePair<string, ProductDefinition> pair in Backend.ProductsByProductId)
      {
         this.itemContainer.AddChild(this.CreateShopItemButton(pair.Value, menuItemIndex++));
      }
   }

   /// <summary>
   /// Reads Backend.IsConnected rather than the argument.
   /// </summary>
   private void Backend_OnConnectivityChanged(bool isConnected)
   {
      if (!Backend.IsConnected)
      {
         this.Close();
      }
   }

   private void PersistentState_OnChanged(object sender, System.EventArgs e)
   {
      this.refreshPremium();
   }

   private void refreshPremium()
   {
      ((TextGuiContent)this.windowContent["PremiumBalance_Label"].Content).Text = PersistentState.Instance.Premium.ToString("###,###,###,###,##0");
   }

   private void closeButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      this.Close();
   }

   /// <summary>
   /// On success, %amount% in the message is replaced with the purchased PremiumAmount.
   /// </summary>
   private void payment_OnProductPurchased(ProductDefinition product, string error)
   {
      if (!string.IsNullOrEmpty(error))
      {
         this.ShowMessage(string.Empty, error, null, true);
      }
      else
      {
         this.ShowMessage(string.Empty, "success/payment", delegate(GuiElement Container, string origText)
         {
            return origText.Replace("%amount%", product.PremiumAmount.ToString());
         }, false);
      }
   }

   private GuiElement CreateShopItemButton(ProductDefinition product, int index)
   {
      Dictionary<string, GuiElement> variables;
      GuiElement button = this.productButtonSetup.InstantiateTree(out variables);
      // Buttons stack downward at 1.1 button heights. With a height of 0.2, indexes 0, 1 and 2 sit
      // at y = 1, 0.78 and 0.56.
      button.PositionRelParent = new Vector2(0, 1 - index * button.SizeRelParent.y * 1.1f);

      ((TextGuiContent)variables["Product_Label"].Content).Text = (product == null ? "Gimme free" : product.Price + " " + product.Currency + ": " + product.PremiumAmount + " C");
      variables["Product_Button"].UserData = product;
      variables["Product_Button"].OnClicked += this.OnPurchaseButtonClicked;
      return button;
   }

   /// <summary>
   /// A null UserData marks the debug entry, which adds 5 premium locally and persists it without
   /// calling Payment.
   /// </summary>
   private void OnPurchaseButtonClicked(GuiElement sender, int button, Vector3 localPos, bool down)
   {
      var product = sender.UserData as ProductDefinition;
      if (product == null)
      {
         PersistentState.Instance.Premium += 5;
         PersistentState.Instance.Persist();
         return;
      }

      Payment.Instance.Purchase(product.ProductId);
   }
}
