/*
 * Holds a coupon's code, expiry time and euro amount, and converts it to and from a single
 * '#'-separated text record. Parse reads the record in the order that ToString writes it: code,
 * then date, then amount. Equality compares these text forms, so two coupons with the same three
 * values are equal.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

internal sealed class Coupon
{
    internal String CouponCode;
    internal DateTime ExpirationDate;
    internal float AmountEuro;

    internal Coupon(String code, DateTime expiryDate, float amountEuro)
    {
        this.CouponCode = code;
        this.ExpirationDate = expiryDate;
        this.AmountEuro = amountEuro;
    }

    internal bool HasExpired()
    {
        // Minutes until expiry; a value of -1 means expiry was one minute ago. Exactly zero does
        // not count as expired.
        double expiresInMinutes = (ExpirationDate - DateTime.Now).TotalMinutes;
        if (expiresInMinutes < 0)
            return true;
        return false;
    }

    /// <summary>
    /// Returns null for null or empty input. A record with fewer than three fields throws when it
    /// is indexed, and a bad date or number throws in Parse.
    /// </summary>
    internal static Coupon Parse(String couponData)
    {
        if (String.IsNullOrEmpty(couponData))
            return null;
        String[] fields = couponData.Split(new Char[] { '#' });
        return new Coupon(fields[0], DateTime.Parse(fields[1]), float.Parse(fields[2]));
    }

    // should be the inverse of the parse mehod above
    public override String ToString()
    {
        return CouponCode + "#" + ExpirationDate.ToString() + "#" + AmountEuro;
    }

    public override bool Equals(object obj)
    {
        if (obj is Coupon)
        {
            return this.ToString().Equals(obj.ToString());
        }
        else return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
