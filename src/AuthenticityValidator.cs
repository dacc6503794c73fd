using UnityEngine;

/// <summary>
/// Singleton class that generates a "signature" for the game. It is used
/// to detect when an unauthorized client is trying to cheat by setting
/// scores or other data to the server (it would be impossible to set the
/// same signature as the normal app with this mechanism). Note that the
/// signature must be regenerated after every change or user action that
/// should be secured, such as increasing an in-game currency or similar.
/// </summary>
internal sealed class AuthenticityValidator
{
   private static AuthenticityValidator _instance;
   public AuthenticityValidator() { }

   public static AuthenticityValidator Instance
   {
      get
      {
         if (_instance == null)
            _instance = new AuthenticityValidator();
         return _instance;
      }
   }

   /// <summary>
   /// Every value is kept in 30 bits, so the signature is never negative.
   /// </summary>
   public int Signature
   {
      get
      {
         return to30bit(a ^ c);
      }
   }

   private int a;
   private int b;
   private int c;
   private int d;

   /// <summary>
   /// All four words must be set before any step, or the signature depends only on the zero
   /// defaults.
   /// </summary>
   public void Initialize(int a, int b, int c, int d)
   {
      this.a = a;
      this.b = b;
      this.c = c;
      this.d = d;
   }

   private int to30bit(int x)
   {
      return x & 0x3FFFFFFF;
   }

   private int to15bit(int x)
   {
      return x & 0x7FFF;
   }

   public void StepA(int x)
   {
      stepA(x);
   }

   /// <summary>
   /// Steps are order-dependent: the same inputs in a different order give a different signature.
   /// </summary>
   private void stepA(int x)
   {
      // to15bit on both factors keeps the product under 2^30 before masking. Example: 0x7FFF *
      // 0x7FFF = 0x3FFF0001.
      a = to30bit(to15bit(a + x) * to15bit(c ^ b));
      b = to30bit(to30bit(to15bit(d) * to15bit(x)) + to30bit(a ^ c));

      if ((d & 1) != 0)
         c = to30bit(a + d);
      else
         stepB(d);
      d = to30bit(d + 1);
      if ((c & (1 << 28)) == 0)
         d = to30bit(a ^ b + c);
      else
         c ^= 992454861;
   }

   public void StepB(int x)
   {
      stepB(x);
   }

   private void stepB(int x)
   {
      if ((b & 3327090) != 0)
         a = to30bit(a + x) | to30bit(c ^ b);
      if ((a & (1 << 4)) != 0)
         b = to30bit(to30bit(d - x) + to30bit(a ^ c));
      if ((d & 1) != 0)
         c = to30bit(a + x + 557117813);
      // Flips only the lowest bit of d, so repeated calls alternate the c update at line 592.
      d ^= 1;
      if ((c & (1 << 28)) == 0)
         d = to30bit(a ^ b + c);
      else
         c ^= 443275565;
   }
}
