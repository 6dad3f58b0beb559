/*
 * Maps short language codes to display names and .NET cultures, and lists the languages offered
 * for selection.
 */
using System.Collections.Generic;

namespace Ralsafen.Pay;

public record ApplicationLanguage(string Culture)
{
    public override string ToString()
    {
        // Any unmatched code, null included, gets the Ukrainian name, which matches the fallback
        // in GetCulture.
        return Culture switch
        {
            "uk" => "Українська",
            "en" => "English",
            "kz" => "Қазақ тілі",
            "az" => "Azərbaycan dili",
            "ro" => "Română",
            _ => "Українська"
        };
    }

    public static System.Globalization.CultureInfo GetCulture(string culture)
    {
        // Builds a new CultureInfo on each call; "kz" maps to the "kk-KZ" culture name, and
        // unknown codes fall back to "uk-UA".
        return culture switch
        {
            "uk" => new System.Globalization.CultureInfo("uk-UA"),
            "en" => new System.Globalization.CultureInfo("en-US"),
            "kz" => new System.Globalization.CultureInfo("kk-KZ"),
            "az" => new System.Globalization.CultureInfo("az-Latn-AZ"),
            "ro" => new System.Globalization.CultureInfo("ro-RO"),
            _ => new System.Globalization.CultureInfo("uk-UA")
        };
    }

    /// <summary>
    /// Lazily yields three languages in this order; "kz" and "ro" are mapped above but not listed.
    /// </summary>
    public static IEnumerable<ApplicationLanguage> GetItems()
    {
        yield return new ApplicationLanguage("uk");
        yield return new ApplicationLanguage("en");
        yield return new ApplicationLanguage("az");
    }
}
