/*
 * Shows the stored coupon's code, with its amount and localized short expiry date filled into the
 * title. The coupon is read once in the constructor. Without a coupon the code is empty and the
 * title stays as written.
 */
using UnityEngine;

sealed class CouponWindow : GuiWindow
{
    internal CouponWindow(GuiPage page, GuiSetup guiSetup) : base(page, guiSetup)
    {
        var coupon = PersistentState.Instance.GetCoupon();
        this.windowContent["Close_Button_ClickArea"].OnClicked += closeButton_OnClicked;
        (this.windowContent["CouponCode"].Content as TextGuiContent).Text = coupon != null ? coupon.CouponCode : string.Empty;
        (this.windowContent["Title"].Content as TextGuiContent).replacers.Add(new TextGuiContentPlaceholderReplacer(delegate(GuiElement Container, string origText) {
            if (coupon == null) return origText;
            var df = Localization.Instance.GetDateTimeFormat();
            return origText
                .Replace("%amount%", coupon.AmountEuro + string.Empty)
                .Replace("%enddate%", coupon.ExpirationDate.ToString("d", df));
        }));
    }

    private void closeButton_OnClicked(GuiElement sender, int button, Vector3 localPos, bool down)
    {
        Close();
    }
}
