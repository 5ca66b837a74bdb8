/*
 * Checks and classifies payment card numbers. NormalizeCardNumber keeps only the digits.
 * IsCardNumberValid runs the Luhn checksum. GetCardType matches length and leading digits against
 * a fixed table. The check and the lookup expect an already normalized, non-null string, because
 * neither one skips non-digits.
 */
using System.Text;
using System.Text.RegularExpressions;
using System;

namespace FirstFloor.ModernUI.App.Tools.CardManager
{
  public class CreditCard
  {
    /// <summary>
    /// GetCardType returns the first row whose length and prefix both match, so order matters. A
    /// 16-digit number starting with 4 is VISA, and one starting with 35 falls through to the JCB
    /// row.
    /// </summary>
    private static CardTypeInfo[] _cardTypeInfo = new CardTypeInfo[]
    {
            new CardTypeInfo("^(51|52|53|54|55)", 16, CardType.MasterCard),
            new CardTypeInfo("^(4)", 16, CardType.VISA),
            new CardTypeInfo("^(4)", 13, CardType.VISA),
            new CardTypeInfo("^(34|37)", 15, CardType.Amex),
            new CardTypeInfo("^(6011)", 16, CardType.Discover),
            new CardTypeInfo("^(300|301|302|303|304|305|36|38)", 14, CardType.DinersClub),
            new CardTypeInfo("^(3)", 16, CardType.JCB),
            new CardTypeInfo("^(2131|1800)", 15, CardType.JCB),
            new CardTypeInfo("^(2014|2149)", 15, CardType.enRoute),
    };

    /// <summary>
    /// Luhn check from the rightmost digit, doubling every second digit. For 79927398713 the
    /// addends sum to 70, so it passes. An empty string sums to 0 and also passes.
    /// </summary>
    public static bool IsCardNumberValid(string cardNumber)
    {
      int sum = 0, digit, addend;
      bool doubled = false;
      for (int i = cardNumber.Length - 1; i >= 0; i--)
      {
        // Subtracting 0x30 ('0') maps '7' to 7, so the input is assumed to hold only digits.
        digit = cardNumber[i] - 0x30;

        if (doubled)
        {
          addend = 0;
          // Adds the digits of the doubled value, e.g. 8 doubles to 16 and contributes 1 + 6 = 7.
          for (int d = digit * 2; d > 0; d /= 10)
          {
            addend += d % 10;
          }
        }
        else
        {
          addend = digit;
        }
        sum += addend;

        doubled = !doubled;
      }
      return (sum % 10) == 0;
    }

    public static String NormalizeCardNumber(String cardNumber)
    {
      if (cardNumber == null)
        cardNumber = String.Empty;
      StringBuilder normalizedCardNumberBuilder = new StringBuilder();
      foreach (char c in cardNumber)
      {
        if (Char.IsDigit(c))
          normalizedCardNumberBuilder.Append(c);
      }
      return normalizedCardNumberBuilder.ToString();
    }

    /// <summary>
    /// Returns Unknown when no row matches. A null number throws when its Length is read.
    /// </summary>
    public static CardType GetCardType(string cardNumber)
    {
      foreach (CardTypeInfo eachCardtypeInfo in _cardTypeInfo)
      {
        if (cardNumber.Length == eachCardtypeInfo.Length &&
            Regex.IsMatch(cardNumber, eachCardtypeInfo.RegEx))
          return eachCardtypeInfo.Type;
      }
      return CardType.Unknown;
    }

    public enum CardType
    {
      Unknown = 0,
      MasterCard = 1,
      VISA = 2,
      Amex = 3,
      Discover = 4,
      DinersClub = 5,
      JCB = 6,
      enRoute = 7
    }

    private class CardTypeInfo
    {
      public CardTypeInfo(string regEx, int length, CardType type)
      { RegEx = regEx; Length = length; Type = type; }
      public string RegEx { get; set; }
      public int Length { get; set; }
      public CardType Type { get; set; }
    }
  }
}
