// Working replacement for TranslationExtensionAPI, the localisation library of 003 (the OS Recovery Tool): a
// translation manager with the current language, answering keys from a provider over a .resx resource set.
// Only the members that 003 calls.
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace TranslationExtensionAPI
{
    public interface ITranslationProvider
    {
        /// <summary>The text of the key in the language, or null when the provider has none.</summary>
        object Translate(string key, CultureInfo language);
    }

    /// <summary>Translates from the resources (baseName) of an assembly, falling back to the neutral language.</summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager _resourceManager;

        public ResxTranslationProvider(string baseName, Assembly assembly)
        {
            _resourceManager = new ResourceManager(baseName, assembly);
        }

        public object Translate(string key, CultureInfo language) => _resourceManager.GetString(key, language);
    }

    public class TranslationManager
    {
        private static readonly Lazy<TranslationManager> s_instance = new Lazy<TranslationManager>(() => new TranslationManager());
        private CultureInfo _currentLanguage;

        public static TranslationManager Instance => s_instance.Value;

        public ITranslationProvider TranslationProvider { get; set; }

        /// <summary>The language translated to; the thread's UI language until one is set.</summary>
        public CultureInfo CurrentLanguage
        {
            get => _currentLanguage ?? CultureInfo.CurrentUICulture;
            set => _currentLanguage = value;
        }

        /// <summary>The text of the key, or the key marked as !key! when no provider knows it.</summary>
        public object Translate(string key) => TranslationProvider?.Translate(key, CurrentLanguage) ?? "!" + key + "!";
    }
}
