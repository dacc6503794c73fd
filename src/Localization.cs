/*
 * Loads localized strings for the game from XLIFF text assets under Resources and serves them by
 * key through one shared instance. The static constructor fills two tables keyed by
 * SystemLanguage: one gives the suffix of each language's asset name, the other its CultureInfo.
 * Only after both are filled does it create the instance, which loads English. LoadLanguage
 * reloads the English table as a fallback before trying the requested language, then rebuilds a
 * frequency-sorted set of the characters in use and raises OnLocalizationChanged. GetLocaText
 * looks a key up in the current table, then in the fallback table, and returns the key itself when
 * neither has it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Linq;

[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
sealed class Localization
{
    internal sealed class ObfuscatedCryptoStream : System.Security.Cryptography.CryptoStream { 
        /// <summary>
        /// Passing true opens the stream for writing and false for reading; the stream and
        /// transform are handed to the base constructor unchanged.
        /// </summary>
        public ObfuscatedCryptoStream(System.IO.Stream stream, System.Security.Cryptography.ICryptoTransform trans, bool write) : base(stream, trans, write ? System.Security.Cryptography.CryptoStreamMode.Write : System.Security.Cryptography.CryptoStreamMode.Read) {}
    }

    /// <summary>
    /// English is both the table loaded at construction and the one every lookup falls back to. Its
    /// entries must stay in both maps, since LoadLanguage and GetCultureInfo index them with it
    /// directly.
    /// </summary>
    internal const SystemLanguage FallbackLanguage = SystemLanguage.English;
    
    internal static Localization Instance
    {
        get;
        private set;
    }

    internal SystemLanguage CurrentLanguage
    {
        get;
        private set;
    }
   
    /// <summary>
    /// Raised with a null sender and null arguments after each LoadLanguage call that gets past
    /// loading, whether or not the requested language loaded.
    /// </summary>
    internal event EventHandler OnLocalizationChanged;

    /// <summary>
    /// Suffix of each language's asset name; German, for example, leads to the path
    /// Localization/coldspace_de. A language with no entry here cannot be loaded and leaves English
    /// current.
    /// </summary>
    internal static readonly Dictionary<SystemLanguage, string> LangIdentifierMap;

    /// <summary>
    /// Holds the same languages as LangIdentifierMap; Norwegian maps to the neutral culture "no"
    /// rather than a region-specific one.
    /// </summary>
    internal static readonly Dictionary<SystemLanguage, CultureInfo> LanguageCultureMap;

    /// <summary>
    /// Every distinct character of the current table, most frequent first, excluding carriage
    /// return, line feed and tab.
    /// </summary>
    public string FontCharSetSorted
    {
        get;
        private set;
    }

    static Localization()
    {
        try
        {
            LangIdentifierMap = new Dictionary<SystemLanguage, string>();
            LangIdentifierMap.Add(SystemLanguage.Afrikaans, "za");
            LangIdentifierMap.Add(SystemLanguage.Arabic, "ar");
            LangIdentifierMap.Add(SystemLanguage.Belarusian, "by");
            LangIdentifierMap.Add(SystemLanguage.Bulgarian, "bg");
            LangIdentifierMap.Add(SystemLanguage.Chinese, "cn");
            LangIdentifierMap.Add(SystemLanguage.Czech, "cz");
            LangIdentifierMap.Add(SystemLanguage.Danish, "dk");
            LangIdentifierMap.Add(SystemLanguage.Dutch, "nl");
            LangIdentifierMap.Add(SystemLanguage.English, "en");
            LangIdentifierMap.Add(SystemLanguage.Estonian, "ee");
            LangIdentifierMap.Add(SystemLanguage.Finnish, "fi");
            LangIdentifierMap.Add(SystemLanguage.French, "fr");
            LangIdentifierMap.Add(SystemLanguage.German, "de");
            LangIdentifierMap.Add(SystemLanguage.Greek, "gr");
            LangIdentifierMap.Add(SystemLanguage.Hungarian, "hu");
            LangIdentifierMap.Add(SystemLanguage.Indonesian, "id");
            LangIdentifierMap.Add(SystemLanguage.Italian, "it");
            LangIdentifierMap.Add(SystemLanguage.Japanese, "jp");
            LangIdentifierMap.Add(SystemLanguage.Korean, "kr");
            LangIdentifierMap.Add(SystemLanguage.Latvian, "lv");
            LangIdentifierMap.Add(SystemLanguage.Lithuanian, "lt");
            LangIdentifierMap.Add(SystemLanguage.Norwegian, "no");
            LangIdentifierMap.Add(SystemLanguage.Polish, "pl");
            LangIdentifierMap.Add(SystemLanguage.Portuguese, "pt");
            LangIdentifierMap.Add(SystemLanguage.Romanian, "ro");
            LangIdentifierMap.Add(SystemLanguage.Russian, "ru");
            LangIdentifierMap.Add(SystemLanguage.Slovak, "sk");
            LangIdentifierMap.Add(SystemLanguage.Slovenian, "si");
            LangIdentifierMap.Add(SystemLanguage.Spanish, "es");
            LangIdentifierMap.Add(SystemLanguage.Thai, "th");
            LangIdentifierMap.Add(SystemLanguage.Turkish, "tr");
            LangIdentifierMap.Add(SystemLanguage.Ukrainian, "ua");
            LangIdentifierMap.Add(SystemLanguage.Vietnamese, "vn");
            LanguageCultureMap = new Dictionary<SystemLanguage, CultureInfo>();
		    LanguageCultureMap.Add(SystemLanguage.Afrikaans, new CultureInfo("af-ZA"));
            LanguageCultureMap.Add(SystemLanguage.Arabic, new CultureInfo("ar-IQ"));
            LanguageCultureMap.Add(SystemLanguage.Belarusian, new CultureInfo("be-BY"));
            LanguageCultureMap.Add(SystemLanguage.Bulgarian, new CultureInfo("bg-BG"));
            LanguageCultureMap.Add(SystemLanguage.Chinese, new CultureInfo("zh-CN"));
            LanguageCultureMap.Add(SystemLanguage.Czech, new CultureInfo("cs-CZ"));
            LanguageCultureMap.Add(SystemLanguage.Danish, new CultureInfo("da-DK"));
            LanguageCultureMap.Add(SystemLanguage.Dutch, new CultureInfo("nl-NL"));
            LanguageCultureMap.Add(SystemLanguage.English, new CultureInfo("en-US"));
            LanguageCultureMap.Add(SystemLanguage.Estonian, new CultureInfo("et-EE"));
            LanguageCultureMap.Add(SystemLanguage.Finnish, new CultureInfo("fi-FI"));
            LanguageCultureMap.Add(SystemLanguage.French, new CultureInfo("fr-FR"));
            LanguageCultureMap.Add(SystemLanguage.German, new CultureInfo("de-DE"));
            LanguageCultureMap.Add(SystemLanguage.Greek, new CultureInfo("el-GR"));
            LanguageCultureMap.Add(SystemLanguage.Hungarian, new CultureInfo("hu-HU"));
            LanguageCultureMap.Add(SystemLanguage.Indonesian, new CultureInfo("id-ID"));
            LanguageCultureMap.Add(SystemLanguage.Italian, new CultureInfo("it-IT"));
            LanguageCultureMap.Add(SystemLanguage.Japanese, new CultureInfo("ja-JP"));
            LanguageCultureMap.Add(SystemLanguage.Korean, new CultureInfo("ko-KR"));
            LanguageCultureMap.Add(SystemLanguage.Latvian, new CultureInfo("lv-LV"));
            LanguageCultureMap.Add(SystemLanguage.Lithuanian, new CultureInfo("lt-LT"));
            LanguageCultureMap.Add(SystemLanguage.Norwegian, new CultureInfo("no"));
            LanguageCultureMap.Add(SystemLanguage.Polish, new CultureInfo("pl-PL"));
            LanguageCultureMap.Add(SystemLanguage.Portuguese, new CultureInfo("pt-PT"));
            LanguageCultureMap.Add(SystemLanguage.Romanian, new CultureInfo("ro-RO"));
            LanguageCultureMap.Add(SystemLanguage.Russian, new CultureInfo("ru-RU"));
            LanguageCultureMap.Add(SystemLanguage.Slovak, new CultureInfo("sk-SK"));
            LanguageCultureMap.Add(SystemLanguage.Slovenian, new CultureInfo("sl-SI"));
            LanguageCultureMap.Add(SystemLanguage.Spanish, new CultureInfo("es-ES"));
            LanguageCultureMap.Add(SystemLanguage.Thai, new CultureInfo("th-TH"));
            LanguageCultureMap.Add(SystemLanguage.Turkish, new CultureInfo("tr-TR"));
            LanguageCultureMap.Add(SystemLanguage.Ukrainian, new CultureInfo("uk-UA"));
            LanguageCultureMap.Add(SystemLanguage.Vietnamese, new CultureInfo("vi-VN"));

                
            // Created last so both maps are filled before the constructor's LoadLanguage indexes
            // them. If anything above throws, the exception is only logged and Instance stays
            // null.
            Instance = new Localization();
        }
        catch(Exception e)
	    {
		    Debug.Log (e.Message + ", " + e.StackTrace);
	    }
	}

    private Localization()
    {
        LoadLanguage(FallbackLanguage);
    }

    /// <summary>
    /// Strings for CurrentLanguage, keyed by trans-unit id.
    /// </summary>
    private Dictionary<string, string> LocaContent;
    /// <summary>
    /// English strings, reloaded on every LoadLanguage call and consulted when a key is missing
    /// from LocaContent.
    /// </summary>
    private Dictionary<string, string> LocaFallbackContent;

    internal CultureInfo GetCultureInfo()
    {
        // Because both maps hold the same languages, the else branch is reached only if
        // CurrentLanguage has no entry at all, and then en-US is returned.
        if (LanguageCultureMap.ContainsKey(CurrentLanguage) && LanguageCultureMap[CurrentLanguage] != null)
        {
            return LanguageCultureMap[CurrentLanguage];
        } else
        {
            Debug.Log("No culture found for language: " + CurrentLanguage);
            return LanguageCultureMap[Localization.FallbackLanguage];
        }
    }

    internal System.Globalization.DateTimeFormatInfo GetDateTimeFormat()
    {
        CultureInfo culture = GetCultureInfo();
        return culture.DateTimeFormat;
    }

    internal bool LoadLanguage(SystemLanguage language)
    {
        try
	    {
            // English is reloaded on every call, even when it is also the requested language, so
            // the fallback table is in place before the requested one is attempted.
            if (!tryLoadLocaFromAsset("Localization/coldspace_" + LangIdentifierMap[FallbackLanguage], out LocaFallbackContent))
            {
                Debug.LogError("Content for fallback language \"" + FallbackLanguage + "\" could not be loaded. This is a serious problem.");
            }
            // CurrentLanguage is set to English first so that it stays English if the requested
            // language fails below.
            CurrentLanguage = FallbackLanguage;

            if ((!LangIdentifierMap.ContainsKey(language))
                || !tryLoadLocaFromAsset("Localization/coldspace_" + LangIdentifierMap[language], out LocaContent))
            {
                // On this path the requested language either has no identifier or its asset failed
                // to load. In the latter case LocaContent is an empty dictionary, so GetLocaText
                // serves English text for every key and the character set is built from that empty
                // table.
                buildRequiredFontCharSet();
                if (OnLocalizationChanged != null)
                {
                    OnLocalizationChanged(null, null);
                }
                return false;
            }
            CurrentLanguage = language;

            buildRequiredFontCharSet();

            if (OnLocalizationChanged != null)
            {
                OnLocalizationChanged(null, null);
            }

            return true;
	    }
	    catch(Exception e)
	    {
		    // Exceptions are logged and reported as false, and the event is not raised on this
		    // path.
		    Debug.Log (e.Message + ", " + e.StackTrace);
            return false;
	    }
    }

    private void buildRequiredFontCharSet()
    {
        // Counts how often each character occurs across all values of LocaContent; only the
        // current table is scanned, not the fallback one.
        Dictionary<char, int> characters = new Dictionary<char, int>();

        foreach(string locaString in LocaContent.Values)
        {
            foreach (char character in locaString)
            {
                if(character == '\r' || character == '\n' || character == '\t')
                    continue;

                if(!characters.ContainsKey(character))
                {
                    characters[character] = 1;
                } else
                {
                    characters[character]++;
                }
            }
        }

        KeyValuePair<char, int>[] result = characters.ToArray();

        // Negating the comparison sorts by count in descending order. For example, values "AAB"
        // and "A" give A:3 and B:1, so the result is "AB". Array.Sort is not stable, so characters
        // with equal counts come out in no fixed order.
        Array.Sort(result, (setA, setB) => {
            return -setA.Value.CompareTo(setB.Value);
        });

        // remove keys to only have a ordered char array
        var builder = new char[result.Length];
        for (int counter = 0; counter < result.Length; counter++)
        {
            builder[counter] = result[counter].Key;
        }
        FontCharSetSorted = new string(builder);
    }

    private bool tryLoadLocaFromAsset(string assetPath, out Dictionary<string, string> content)
    {   
        content = new Dictionary<string, string>();

        // load content
        try
        {
            // Resources.Load takes the path without a file extension; a missing asset returns
            // false with content left empty.
            TextAsset asset = Resources.Load(assetPath, typeof(TextAsset)) as TextAsset;

            if (asset == null)
                return false;
     
            // remove additional header from asset
            var fixedString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + asset.text.Substring(asset.text.IndexOf("<file"));
 
            // remove additional tailing footer from asset
            fixedString = fixedString.Substring(0, fixedString.IndexOf("</xliff"));

            // parse content
            var myxml = new XmlDocument();
            myxml.LoadXml(fixedString);
            XmlNodeList nodeList = myxml.DocumentElement.SelectNodes("/file/body/trans-unit");

            foreach (XmlNode node in nodeList)
            {
                // On a duplicate id the first occurrence is kept, and later ones are logged and
                // skipped.
                if(content.ContainsKey(node.Attributes["id"].Value))
                {
                    Debug.LogError("Duplicate Loca Keys found for " + node.Attributes["id"].Value);
                    continue;
                }
                // The text is taken from the first child node of <source>. A trans-unit without an
                // id attribute, or with an empty <source>, throws here, and the whole load fails
                // with content cleared.
                content.Add(node.Attributes["id"].Value, node.SelectSingleNode("source").FirstChild.Value);
            }

            // special loca entries that are not loaded via localization asset but directly from code
            content.Add("app/internal/commondynamicchars", "000111222333444555666777888999:/");
	    	// The entry added just above puts each digit three times, plus the colon and slash
	    	// once, into every loaded table, so buildRequiredFontCharSet includes them even when
	    	// no loaded string uses them. An asset that already has that id makes the Add throw,
	    	// and the load fails.
	    	return true;
        }
        catch(Exception e)
        {
            Debug.LogWarning(e.Message + ", " + e.StackTrace + " at tryLoadLocaFromAsset in Localization.cs");
            // Clearing matters because the out dictionary was already assigned and possibly partly
            // filled; the caller receives an empty table rather than a partial one.
            content.Clear();
            return false;
        }
    }

    internal string GetLocaText(string key)
    {
        if (LocaContent.ContainsKey(key))
        {
            // ToUpper uses the current thread culture, not GetCultureInfo, so casing follows the
            // system culture rather than the loaded language.
            return LocaContent[key].ToUpper();
        }
        else if (LocaFallbackContent.ContainsKey(key))
        {
            return LocaFallbackContent[key].ToUpper();
        }

        // A key found in neither table is returned exactly as given, without upper-casing.
        return key;
    }
}
