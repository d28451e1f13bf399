namespace Lorvevia.Core.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Picks a mask by shape: anything with @ is an e-mail, an 11- or 16-digit number is an ID or
    /// card, everything else is generic.
    /// </summary>
    public static string MaskValue(this string value)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;

        // Eğer string e-posta içeriyorsa
        if (value.Contains("@"))
        {
            return MaskEmail(value);
        }

        // Eğer sayısal ve belirli uzunlukta ise (kredi kartı, TC)
        if (long.TryParse(value, out _) && (value.Length == 11 || value.Length == 16))
        {
            return value.Length == 11 ? MaskTcKimlikNo(value) : MaskCreditCard(value);
        }

        // Genel string maskeleme
        return MaskGeneric(value);
    }
    public static string MaskEmail(this string email)
    {
        var parts = email.Split('@');
        if (parts.Length != 2) return email;

        var localPart = parts[0];
        var domain = parts[1];
        var maskedLocal = localPart.Length <= 1 ? "*" : localPart[..1] + new string('*', localPart.Length - 1);

        return maskedLocal + "@" + domain;
    }

    /// <summary>
    /// Expects at least 7 characters; shorter input throws.
    /// </summary>
    public static string MaskTcKimlikNo(this string tckn)
    {
        // TC Kimlik numarasını maskele: İlk 7 karakter *, son 4 karakter açık
        return new string('*', 7) + tckn[7..];
    }

    /// <summary>
    /// Shows first 4 and last 4 of a 16-digit number: "1234567812345678" becomes
    /// "1234********5678". Needs at least 12 characters.
    /// </summary>
    public static string MaskCreditCard(this string cardNumber)
    {
        return cardNumber[..4] + new string('*', 8) + cardNumber[12..];
    }

    public static string MaskGeneric(this string value)
    {
        // Genel amaçlı: İlk 2 ve son 2 karakteri açık, diğerlerini maskele
        if (value.Length <= 4) return new string('*', value.Length);

        // "abcdefg" becomes "ab***fg"; inputs of 4 or fewer are fully starred.
        return value[..2] + new string('*', value.Length - 4) + value[^2..];
    }
}
