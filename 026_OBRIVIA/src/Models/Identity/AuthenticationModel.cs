/*
 * Maps the SharedCookies and AvailableLanguages enums to the strings used elsewhere and back, and
 * declares the models for the two-factor step. Each ToStringValue gives a fixed cookie name or
 * culture code per value and throws for any value outside its switch. The reverse lookups loop
 * over Enum.GetValues and call ToStringValue on each value, so they throw if the loop reaches a
 * value missing from the switch before finding a match. ToStringKey gives a language's display
 * name written in a chosen language. The remaining classes hold the two-factor page state, the
 * send-code request and response, and the code to verify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace OBRIVIA.Models.Identity
{
    public static class SharedCookiesEnum
    {
        /// <summary>
        /// This method consumes the <see cref="SharedCookies"/> enumerate and returns the
        /// called frequently string values.
        /// </summary>
        /// <param name="language"><see cref="SharedCookies"/> enumeration from which obtain the string value.</param>
        /// <returns>The string value of the enum value.</returns>
        public static string ToStringValue(this SharedCookies language)
        {
            // Each case returns a constant cookie name; Undefined maps to an empty string so it
            // has a value for the reverse lookup.
            switch (language)
            {
                case SharedCookies.Undefined:
                    return "";
                case SharedCookies.Logged:
                    return ".AspNet.SharedCookie";
                case SharedCookies.TwoFactorUserId:
                    return "Identity.TwoFactorUserId";
                case SharedCookies.RememberBrowser:
                    return "Identity.TwoFactorRememberMe";
                case SharedCookies.ClaveCertificateId:
                    return "Obrivia.ClaveCertificateId";
                default:
                    // Values not listed above, such as an integer cast to the enum, throw instead
                    // of returning a default name.
                    throw new ArgumentOutOfRangeException(nameof(language), language, null);
            }
        }

        /// <summary>
        /// Compares exactly and case-sensitively against each cookie name. For example,
        /// ".AspNet.SharedCookie" gives Logged, while an unknown or differently cased key falls
        /// through to Undefined.
        /// </summary>
        public static SharedCookies GetCookieFromString(string key)
        {
            // Enum.GetValues yields values in ascending order of their underlying numbers, which
            // fixes which value is tested first.
            foreach (SharedCookies cookieType in Enum.GetValues(typeof(SharedCookies)))
            {
                if (cookieType.ToStringValue() == key)
                    return cookieType;
            }
            return SharedCookies.Undefined;
        }

    }

    public static class AvailableLanguagesEnum
    {
        /// <summary>
        /// This method consumes the <see cref="AvailableLanguages"/> enumerate and returns the
        /// called frequently string values.
        /// </summary>
        /// <param name="language"><see cref="AvailableLanguages"/> enumeration from which obtain the string value.</param>
        /// <returns>The string value of the enum value.</returns>
        public static string ToStringValue(this AvailableLanguages language)
        {
            // Returns the culture code used for each language; Undefined gives an empty string.
            switch (language)
            {
                case AvailableLanguages.Undefined:
                    return "";
                case AvailableLanguages.Catalan:
                    return "ca-ES";
                case AvailableLanguages.German:
                    return "de-DE";
                case AvailableLanguages.English:
                    return "en-GB";
                case AvailableLanguages.Spanish:
                    return "es-ES";
                case AvailableLanguages.French:
                    return "fr-FR";
                case AvailableLanguages.Italian:
                    return "it-IT";
                case AvailableLanguages.Portuguese:
                    return "pt-PT";
                default:
                    // Any value without a case throws, and GetLanguageFromString would throw if
                    // its loop reached such a value first.
                    throw new ArgumentOutOfRangeException(nameof(language), language, null);
            }
        }

        /// <summary>
        /// This method consumes the <see cref="AvailableLanguages"/> enumerate and returns the
        /// translated string value.
        /// </summary>
        /// <param name="language"><see cref="AvailableLanguages"/> enumeration from which obtain the string value.</param>
        /// <param name="preferredLang">Language in which to compare the value.</param>
        /// <returns>Returns the correct translation of the language enumarate.</returns>
        public static string ToStringKey(this AvailableLanguages language, AvailableLanguages preferredLang)
        {
            // With English as the preferred language the enum member name itself is returned, for
            // example German gives "German", so the table below has no English entry.
            if (preferredLang == AvailableLanguages.English)
                return language.ToString();
            // The nested table is rebuilt on every call. The outer key is the language to write in
            // and the inner key is the language being named, so Spanish then French reads
            // "Francés".
            var languageNames = new Dictionary<AvailableLanguages, Dictionary<AvailableLanguages, string>>()
            {
                {
                    AvailableLanguages.Catalan,
                    new Dictionary<AvailableLanguages, string>()
                    {
                        {AvailableLanguages.Catalan, "Català"},
                        {AvailableLanguages.German, "Alemany"},
                        {AvailableLanguages.English, "Anglès"},
                        {AvailableLanguages.Spanish, "Espanyol"},
                        {AvailableLanguages.French, "Francès"},
                        {AvailableLanguages.Italian, "Italià"},
                        {AvailableLanguages.Portuguese, "portuguès"},
                    } },
                {
                    AvailableLanguages.German,
                    new Dictionary<AvailableLanguages, string>()
                    {
                        {AvailableLanguages.Catalan, "Katalanisch"},
                        {AvailableLanguages.German, "Deutsch"},
                        {AvailableLanguages.English, "Englisch"},
                        {AvailableLanguages.Spanish, "Spanisch"},
                        {AvailableLanguages.French, "Französisch"},
                        {AvailableLanguages.Italian, "Italienisch"},
                        {AvailableLanguages.Portuguese, "Portugiesisch"},
                    }
                },
                {
                    AvailableLanguages.Spanish,
                    new Dictionary<AvailableLanguages, string>()
                    {
                        {AvailableLanguages.Catalan, "Catalán"},
                        {AvailableLanguages.German, "Alemán"},
                        {AvailableLanguages.English, "Inglés"},
                        {AvailableLanguages.Spanish, "Español"},
                        {AvailableLanguages.French, "Francés"},
                        {AvailableLanguages.Italian, "Italiano"},
                        {AvailableLanguages.Portuguese, "Portugués"},
                    }
                },
                {
                    AvailableLanguages.French,
                    new Dictionary<AvailableLanguages, string>()
                    {
                        {AvailableLanguages.Catalan, "Catalan"},
                        {AvailableLanguages.German, "Allemand"},
                        {AvailableLanguages.English, "Anglais"},
                        {AvailableLanguages.Spanish, "Espagnol"},
                        {AvailableLanguages.French, "Français"},
                        {AvailableLanguages.Italian, "Italien"},
                        {AvailableLanguages.Portuguese, "Portugais"},
                    }
                },
                {
                    AvailableLanguages.Italian,
                    new Dictionary<AvailableLanguages, string>()
                    {
                        {AvailableLanguages.Catalan, "Catalano"},
                        {AvailableLanguages.German, "Tedesco"},
                        {AvailableLanguages.English, "Inglese"},
                        {AvailableLanguages.Spanish, "Spagnolo"},
                        {AvailableLanguages.French, "Francese"},
                        {AvailableLanguages.Italian, "Italiano"},
                        {AvailableLanguages.Portuguese, "Portoghese"},
                    }
                },
                {
                    AvailableLanguages.Portuguese,
                    new Dictionary<AvailableLanguages, string>()
                    {
                        {AvailableLanguages.Catalan, "Catalão"},
                        {AvailableLanguages.German, "Alemão"},
                        {AvailableLanguages.English, "Inglês"},
                        {AvailableLanguages.Spanish, "Espanhol"},
                        {AvailableLanguages.French, "Francês"},
                        {AvailableLanguages.Italian, "Italiano"},
                        {AvailableLanguages.Portuguese, "Português"},
                    }
                },
            };

            // Throws KeyNotFoundException when preferredLang is not one of the six outer keys, for
            // example Undefined. It also throws when language has no inner entry, for example
            // Undefined named in Spanish; with English preferred, Undefined instead returns
            // "Undefined" from the early branch.
            return languageNames[preferredLang][language];
        }

        /// <summary>
        /// This method consumes the <see cref="AvailableLanguages"/> value and returns the
        /// enumeration value of that string value.
        /// </summary>
        /// <param name="lang">String from which obtain the enumeration value.</param>
        /// <returns>The enumeration value of the available languages.</returns>
        public static AvailableLanguages GetLanguageFromString(string lang)
        {
            // A null input skips the loop and falls back to English.
            if (lang is not null)
            {
                foreach (AvailableLanguages langType in Enum.GetValues(typeof(AvailableLanguages)))
                {
                    // Matches by ordinal, case-sensitive substring, and the first value in enum
                    // order wins. "es" matches es-ES, but "ES" matches whichever of ca-ES or es-ES
                    // comes first. An empty string matches the first value, since every string
                    // contains it, and "en-US" matches nothing and falls back to English.
                    if (langType.ToStringValue().Contains(lang))
                        return langType;

                }
            }
            return AvailableLanguages.English;
        }
    }

    /// <summary>
    /// Adds the two-factor step state to the shared language, translation and script fields of
    /// AccountModelInfo.
    /// </summary>
    public class AuthenticationControllerModel : AccountModelInfo
    {
        public TwoFactorProviders TwoFactorProvider { get; set; }
        public string? UserInfo { get; set; }
        public bool RememberBrowserAvailable { get; set; }
        public bool HasPendingTwoFactorAuth { get; set; }
        public bool ForceRedirect { get; set; }
    }

    public class SendVerificationCodeRequest
    {
        public bool RememberMe { get; set; }
        public AvailableLanguages CurrentLanguage { get; set; } = AvailableLanguages.English;
        public TwoFactorProviders TwoFactorProvider { get; set; }
    }

    public class SendVerificationCodeResponse
    {
        public bool Succeeded { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Code starts empty rather than null, so an omitted code arrives as "".
    /// </summary>
    public class RequestVerifyCode
    {
        public string Code { get; set; } = "";
        public TwoFactorProviders TwoFactorProvider { get; set; }
        public bool RememberMe { get; set; }
        public bool RememberBrowser { get; set; }
    }
}
