/*
 * Translates string ids for the user interface from app.config sections named after a lowercase
 * culture tag plus ".Translation", each listing string entries with an id and a translation.
 * TranslateString tries the full tag, then its language part, then English, and finally returns
 * the id itself; TranslateConverter calls it from XAML bindings, and the section classes describe
 * the configuration layout.
 */
using System;
using System.Windows.Data;
using System.Configuration;
using System.Globalization;
using System.Windows.Markup;

namespace SetupBootstrapper
{
    public class TranslateConverter : IValueConverter
    {

        /// <summary>
        /// parameter is the string id; a bound string value replaces the binding culture as the
        /// tag, so a change of that value re-runs the lookup.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string myCulture = culture.IetfLanguageTag;

            if (value is string)
            {
                myCulture = (string)value;
            }

            return Translate.TranslateString(myCulture, (string)parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way only; translated text is never written back.
            throw new NotSupportedException("This method should never be called");
        }
    }

    public class TranslationElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsRequired = true, IsKey = true)]
        public string Id
        {
            get { return (string)base["id"]; }
            set { base["id"] = value; }
        }

        [ConfigurationProperty("translation", IsRequired = true)]
        public string Translation
        {
            get { return (string)base["translation"]; }
            set { base["translation"] = value; }
        }
    }

    /// <summary>
    /// BasicMap with element name "string" lets entries be written as plain string elements without
    /// add, remove or clear.
    /// </summary>
    [ConfigurationCollection(typeof(TranslationElement), AddItemName = "string", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class TranslationSectionCollection : ConfigurationElementCollection
    {
        public TranslationElement this[int index]
        {
            get
            {
                return (TranslationElement)base.BaseGet(index);
            }
            set
            {
                // Setting an index replaces the element there.
                if (base.BaseGet(index) != null)
                {
                    base.BaseRemoveAt(index);
                }

                base.BaseAdd(index, value);
            }
        }

        new public TranslationElement this[string id]
        {
            // BaseGet by key yields null for an unknown id, which TranslateString relies on.
            get { return (TranslationElement)base.BaseGet(id); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new TranslationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as TranslationElement).Id;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "string";
            }
        }
    }

    public class TranslationSection : ConfigurationSection
    {
        [ConfigurationProperty("translations")]
        public TranslationSectionCollection Translations
        {
            get { return (TranslationSectionCollection)base["translations"]; }
        }
    }

    public class Translate
    {
        public static string TranslateString(string cultureId, string id)
        {
            // Lowercasing means section names must be lowercase, e.g. "de-DE" looks up
            // "de-de.Translation".
            cultureId = cultureId.ToLower();

            try
            {
                TranslationSection translationSection;

                try
                {
                    // GetSection returns null for an undeclared section; a malformed one is
                    // treated the same.
                    translationSection = (TranslationSection)ConfigurationManager.GetSection(cultureId + ".Translation");
                }
                catch (ConfigurationErrorsException)
                {
                    translationSection = null;
                }

                // E.g. "de-at" falls back to "de.Translation".
                if (translationSection == null && cultureId.IndexOf('-') > -1) // try other culture with less specific locale
                {
                    try
                    {
                        translationSection = (TranslationSection)ConfigurationManager.GetSection(cultureId.Split(new char[] { '-' })[0] + ".Translation");
                    }
                    catch (ConfigurationErrorsException)
                    {
                        translationSection = null;
                    }
                }

                if (translationSection != null && translationSection.Translations[id] != null)
                    return translationSection.Translations[id].Translation.Replace(@"\r\n", System.Environment.NewLine);

                // The recursive call cannot recurse again, since "en" skips this branch; an
                // untranslated id comes back unchanged.
                if (cultureId != "en") // English fallback
                    return TranslateString("en", id);

                return id;
            }
            catch (ConfigurationErrorsException e)
            {
                // Errors raised outside the two guarded lookups, such as while reading the
                // entries, return the id followed by the error message.
                return id + e.BareMessage;
            }
        }
    }
}
