/*
 * Keeps a fixed table of language entries, each a two-letter code and a name joined by a comma. It
 * offers the table as the raw array, as a list of names and as a code-to-name dictionary. The
 * constructor builds the dictionary once, while the name list is rebuilt from the table on every
 * read. Both split each entry at its first comma only, so names that contain commas, such as
 * "Ndebele, North; North Ndebele", stay whole. The table is the single source: adding an entry
 * updates all three views.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calredex.Downloader.Library.Helpers;

/// <summary>
/// Every instance carries its own array from the initializer and builds its own dictionary when it
/// is created.
/// </summary>
public class StreamLanguageHelper
{
    /// <summary>
    ///  A dictionary where keys are language codes and values are language names.
    /// </summary>
    readonly Dictionary<string, string> _languageDictionary;
    /// <summary>
    /// Returns the dictionary the helper holds, not a copy, so a caller that adds or removes
    /// entries changes what every later reader of this helper sees. Lookups use the default
    /// case-sensitive comparer: "en" finds English, but "EN" does not.
    /// </summary>
    public Dictionary<string, string> LanguageDictionary => _languageDictionary;

    /// <summary>
    /// Available languages
    /// Format: Language shortcodes, Full language name.
    /// </summary>
    readonly string[] _languages = new string[]{
        "aa,Afar", "ab,Abkhazian", "ae,Avestan", "af,Afrikaans", "ak,Akan", "am,Amharic",
        "an,Aragonese", "ar,Arabic", "as,Assamese", "av,Avaric", "ay,Aymara", "az,Azerbaijani",
        "ba,Bashkir", "be,Belarusian", "bg,Bulgarian", "bh,Bihari languages", "bi,Bislama",
        "bm,Bambara", "bn,Bengali", "bo,Tibetan", "br,Breton", "bs,Bosnian",
        "ca,Catalan; Valencian", "ce,Chechen", "ch,Chamorro", "co,Corsican", "cr,Cree", "cs,Czech",
        "cu,Church Slavic; Old Slavonic; Church Slavonic; Old Bulgarian; Old Church Slavonic",
        "cv,Chuvash", "cy,Welsh", "da,Danish", "de,German", "dv,Divehi; Dhivehi; Maldivian", "dz,Dzongkha",
        "ee,Ewe", "el,Greek, Modern (1453-)", "en,English", "eo,Esperanto", "es,Spanish; Castilian",
        "et,Estonian", "eu,Basque", "fa,Persian", "ff,Fulah", "fi,Finnish", "fj,Fijian",
        "fo,Faroese", "fr,French", "fy,Western Frisian", "ga,Irish", "gd,Gaelic; Scottish Gaelic",
        "gl,Galician", "gn,Guarani", "gu,Gujarati", "gv,Manx", "ha,Hausa", "he,Hebrew", "hi,Hindi",
        "ho,Hiri Motu", "hr,Croatian", "ht,Haitian; Haitian Creole", "hu,Hungarian", "hy,Armenian",
        "hz,Herero", "ia,Interlingua (International Auxiliary Language Association)", "id,Indonesian",
        "ie,Interlingue; Occidental", "ig,Igbo", "ii,Sichuan Yi; Nuosu", "ik,Inupiaq", "io,Ido",
        "is,Icelandic", "it,Italian", "iu,Inuktitut", "ja,Japanese", "jv,Javanese", "ka,Georgian",
        "kg,Kongo", "ki,Kikuyu; Gikuyu", "kj,Kuanyama; Kwanyama", "kk,Kazakh", "kl,Kalaallisut; Greenlandic",
        "km,Central Khmer", "kn,Kannada", "ko,Korean", "kr,Kanuri", "ks,Kashmiri", "ku,Kurdish", "kv,Komi",
        "kw,Cornish", "ky,Kirghiz; Kyrgyz", "la,Latin", "lb,Luxembourgish; Letzeburgesch", "lg,Ganda",
        "li,Limburgan; Limburger; Limburgish", "ln,Lingala", "lo,Lao", "lt,Lithuanian", "lu,Luba-Katanga",
        "lv,Latvian", "mg,Malagasy", "mh,Marshallese", "mi,Maori", "mk,Macedonian", "ml,Malayalam",
        "mn,Mongolian", "mr,Marathi", "ms,Malay", "mt,Maltese", "my,Burmese", "na,Nauru",
        "nb,Bokmål, Norwegian; Norwegian Bokmål", "nd,Ndebele, North; North Ndebele", "ne,Nepali",
        "ng,Ndonga", "nl,Dutch; Flemish", "nn,Norwegian Nynorsk; Nynorsk, Norwegian", "no,Norwegian",
        "nr,Ndebele, South; South Ndebele", "nv,Navajo; Navaho", "ny,Chichewa; Chewa; Nyanja",
        "oc,Occitan (post 1500); Provençal", "oj,Ojibwa", "om,Oromo", "or,Oriya", "os,Ossetian; Ossetic",
        "pa,Panjabi; Punjabi", "pi,Pali", "pl,Polish", "ps,Pushto; Pashto", "pt,Portuguese", "qu,Quechua",
        "rm,Romansh", "rn,Rundi", "ro,Romanian; Moldavian; Moldovan", "ru,Russian", "rw,Kinyarwanda",
        "sa,Sanskrit", "sc,Sardinian", "sd,Sindhi", "se,Northern Sami", "sg,Sango", "si,Sinhala; Sinhalese",
        "sk,Slovak", "sl,Slovenian", "sm,Samoan", "sn,Shona", "so,Somali", "sq,Albanian", "sr,Serbian",
        "ss,Swati", "st,Sotho, Southern", "su,Sundanese", "sv,Swedish", "sw,Swahili", "ta,Tamil",
        "te,Telugu", "tg,Tajik", "th,Thai", "ti,Tigrinya", "tk,Turkmen", "tl,Tagalog", "tn,Tswana", "to,Tonga (Tonga Islands)",
        "tr,Turkish", "ts,Tsonga", "tt,Tatar", "tw,Twi", "ty,Tahitian", "ug,Uighur; Uyghur", "uk,Ukrainian",
        "ur,Urdu", "uz,Uzbek", "ve,Venda", "vi,Vietnamese", "vo,Volapük", "wa,Walloon", "wo,Wolof", "xh,Xhosa",
        "yi,Yiddish", "yo,Yoruba", "za,Zhuang; Chuang", "zh,Chinese", "zu,Zulu"
    };

    /// <summary>
    /// Returns the underlying array itself. Writing to an element changes later LanguageNames
    /// results but not the dictionary, because the constructor built that earlier.
    /// </summary>
    public string[] Languages => _languages;

    /// <summary>
    /// Returns a string array with only the language names.
    /// </summary>
    public string[] LanguageNames => DoGetLanguageNames();

    /// <summary>
    /// The name is all the text after the first comma, so a name with an inner comma stays whole:
    /// "Greek, Modern (1453-)" gives "Greek, Modern (1453-)".
    /// </summary>
    string[] DoGetLanguageNames()
    {
        // Splitting with a count of two gives the code and the rest of the entry, so "ca,Catalan;
        // Valencian" yields "ca" and "Catalan; Valencian". An entry without a comma would have no
        // second element and would throw, but every entry in the table has one.
        return _languages.Select(lang => lang.Split(new[] { ',' }, 2)[1].Trim())
            .ToArray();
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public StreamLanguageHelper()
    {
        // ToDictionary throws on a duplicate key, so each code in the table must appear only once.
        // Names keep their inner commas just as in LanguageNames.
        _languageDictionary = _languages.ToDictionary(
            lang => lang.Split(',')[0].Trim(),
            lang => lang.Split(new[] { ',' }, 2)[1].Trim());
    }
}
